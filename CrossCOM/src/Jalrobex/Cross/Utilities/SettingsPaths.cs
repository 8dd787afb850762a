using System.Runtime.InteropServices;

namespace Jalrobex.Cross.Utilities
{
    using System;

	/// <summary>
	/// Provides the base paths for storing settings.
	/// </summary>
	public class SettingsPaths
	{
        /// <summary>
        /// Gets the application data path.
        /// </summary>
        /// <value>
        /// The application data path.
        /// </value>
        public static string ApplicationDataPath
        {
            get
            {
                // Windows uses the machine-wide data folder, shared by all users, not a per-user
                // one.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // macOS returns the user's home folder itself, so callers usually need to add
                    // their own subfolder.
                    return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }
                else
                {
                    // Linux, BSD cases. The folder is given even before it exists (a new home has no
                    // .config yet); the settings writers create it.
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                }
            }
        }        
    }
}
