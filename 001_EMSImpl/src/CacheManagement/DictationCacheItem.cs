using System;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace EMS.Impl.CacheManagement
{
    /// <summary>
    /// Dictation cache item to be put to the cache dictionary
    /// </summary>
    public class DictationCacheItem
    {
        /// <summary>
        /// Null means no state change has been recorded.
        /// </summary>
        private DateTime? _LastChangedDateTimeUtc;

        /// <summary>
        /// Unique dictation id (System-wide unique)
        /// </summary>
        public Guid DictationID { get; set; }

        /// <summary>
        /// Audio link (usually eg, dictation.uncompressed.wav)
        /// </summary>
        public string AudioFileName { get; set; }

        /// <summary>
        /// Dictation state/status (eg, finished done orf failed)
        /// </summary>
        public enDictationState State { get; set; }

        /// <summary>
        /// Attachment exists
        /// </summary>
        public bool HasAttachment { get; set; }

        /// <summary>
        /// Folder hierarchy (full) - complete path without the cache dir name
        /// with leading and ending ‘/’
        /// </summary>
        public string Hierarchy { get; set; }

        /// <summary>
        /// Last time the dictation state was changed
        /// </summary>
        public DateTime? LastChangedDateTimeUtc
        {
            get => _LastChangedDateTimeUtc;
            set
            {
                _LastChangedDateTimeUtc = value;
            }
        }
    }
}
