namespace EMS.Impl.CacheManagement
{
    /// <summary>
    /// Store dictation data and its folder path
    /// </summary>
    public class DictationCacheItemWithFolder
    {
        /// <summary>
        /// The folder path is kept next to the item, so a lookup can find its folder entry without
        /// searching every folder.
        /// </summary>
        public DictationCacheItem DictationCacheItem { get; set; }

        /// <summary>
        /// Folder relative path
        /// i.e., not including cache dir (with leading and ending "/") for collection, where the dictation is stored
        /// </summary>
        public string FolderPath { get; set; }
    }
}
