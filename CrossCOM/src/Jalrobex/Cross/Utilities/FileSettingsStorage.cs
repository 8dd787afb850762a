namespace Jalrobex.Cross.Utilities
{
    /// <summary>
    /// T needs a public parameterless constructor so a default settings object can be built when
    /// loading fails.
    /// </summary>
    public class FileSettingsStorage<T> where T : new()
    {
        #region local vars
        string datapath;
        #endregion

        public T Settings { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSettingsStorage{T}"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        public FileSettingsStorage(string path)
        {
            datapath = path;
            // The file is read at once, so Settings is set by the time the constructor returns.
            Load();
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        internal void Load()
        {
            try
            {
                // A null or empty path returns default(T) without throwing, so Settings can be
                // null here and not fall back.
                Settings = FileSerializer.DeSerializeObjectFromFile<T>(datapath);
            }
            catch
            {
                Settings = new T();
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            // If Settings is null nothing is written; I/O errors reach the caller.
            FileSerializer.SerializeObject(Settings, datapath);
        }

    }
}
