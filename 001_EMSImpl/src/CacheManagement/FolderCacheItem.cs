using Zentevik.GALNENIA.SpeechExec.DictController;
using System;
using System.Collections.Concurrent;

namespace EMS.Impl.CacheManagement
{
    /// <summary>
    /// Folder cache item to be put to the cache dictionary
    /// Dictionary cache item key: Folder path with leading & ending "/"
    /// </summary>
    public class FolderCacheItem
    {
        /// <summary>
        /// A new folder starts ready for display with an empty dictation map keyed by dictation ID.
        /// </summary>
        public FolderCacheItem()
        {
            FolderAccessibleState = FolderAccessibleState.ReadyForDisplay;
            DictationCacheItems = new ConcurrentDictionary<Guid, DictationCacheItem>();
        }

        public FolderAccessibleState FolderAccessibleState { get; set; }

        /// <summary>
        /// Dictations in this folder only
        /// </summary>
        public ConcurrentDictionary<Guid, DictationCacheItem> DictationCacheItems { get; set; }
    }
}
