namespace CrossCOM.Utilities
{
    /// <summary>
    /// The settings interface
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// Sets the setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void SetSetting(string key, string value);

        /// <summary>
        /// Gets the setting from the json store.
        /// </summary>
        /// <param name="key">The key.</param>
        string GetSetting(string key);

        /// <summary>
        /// Gets the setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        string GetSetting(string key, string value);

        /// <summary>
        /// Clears this store.
        /// </summary>
        void Clear();

    }


}
