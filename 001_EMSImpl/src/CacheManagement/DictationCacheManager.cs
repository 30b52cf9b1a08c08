using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace EMS.Impl.CacheManagement
{
    /// <summary>
    /// The dictations of each folder, keyed by folder path (ending with the separator) and then by
    /// dictation ID. A folder is scanned the first time one of its dictations is looked up.
    /// </summary>
    public class DictationCacheManager
    {
        public static DictationCacheManager I { get; } = new DictationCacheManager();

        /// <summary>
        /// Keys come from GetFolderKey and are ordered by FolderPathReversedComparer; every read
        /// and write of this dictionary happens inside lock (_Folders).
        /// </summary>
        private readonly SortedDictionary<string, FolderCacheItem> _Folders = new SortedDictionary<string, FolderCacheItem>(new FolderPathReversedComparer());

        /// <summary>
        /// Normalises a path so that different spellings of one folder share a key: a relative path
        /// resolves against the current directory and exactly one trailing separator is forced, so
        /// on Windows both C:\Data\Finished and C:\Data\Finished\ give C:\Data\Finished\.
        /// </summary>
        private static string GetFolderKey(string folderPath) => Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        public bool IsCacheExistsForFolder(string folderPath)
        {
            lock (_Folders)
            {
                return _Folders.ContainsKey(GetFolderKey(folderPath));
            }
        }

        public DictationCacheItem GetCacheItem(Guid dictationId, string folderPath)
        {
            // After this call the folder has an entry, because a scan adds one even for a missing
            // directory, so the indexer below finds it.
            AddDictationsToCacheIfMissing(folderPath);

            lock (_Folders)
            {
                // TryGetValue leaves item null when the folder lacks the ID, so callers get null
                // rather than an exception.
                _Folders[GetFolderKey(folderPath)].DictationCacheItems.TryGetValue(dictationId, out var item);
                return item;
            }
        }

        /// <summary>
        /// The cached dictations among the given ones, from whichever of the folders holds them; a
        /// folder not cached yet is scanned first.
        /// </summary>
        public IEnumerable<DictationCacheItem> GetAllCacheItems(Guid[] dictationIds, params string[] folderPaths)
        {
            foreach (var folderPath in folderPaths)
            {
                AddDictationsToCacheIfMissing(folderPath);
            }

            lock (_Folders)
            {
                var folders = folderPaths.Select(folderPath => _Folders[GetFolderKey(folderPath)]).ToList();
                // For each ID, the first folder in folderPaths order that holds it wins, and IDs
                // found nowhere are dropped. With IDs [A, B], folders [Archive, Finished], A in
                // both and B in neither, the result is Archive's A alone. ToList runs the query
                // inside the lock rather than after it is released.
                return dictationIds.Select(id => folders.Select(f => f.DictationCacheItems.TryGetValue(id, out var item) ? item : null).FirstOrDefault(item => item != null))
                    .Where(item => item != null).ToList();
            }
        }

        /// <summary>
        /// The dictation from the archive, else from the finished folder; its item is null when
        /// neither has it.
        /// </summary>
        public DictationCacheItemWithFolder GetCacheItemFromArchiveOrFinishedFolder(Guid dictationId, string archiveFolderPath, string finishedFolderPath)
        {
            var item = GetCacheItem(dictationId, archiveFolderPath);
            // The finished folder is only looked up, and scanned if uncached, when the archive
            // lacks the dictation; FolderPath then names the finished folder even if its item is
            // null.
            return item != null
                ? new DictationCacheItemWithFolder { DictationCacheItem = item, FolderPath = archiveFolderPath }
                : new DictationCacheItemWithFolder { DictationCacheItem = GetCacheItem(dictationId, finishedFolderPath), FolderPath = finishedFolderPath };
        }

        /// <summary>
        /// Scans the folder's dictations into the cache in the background; waits for the scan
        /// when asked to.
        /// </summary>
        public void StartAddDictationsToCache(bool waitForCompletion, string folderPath)
        {
            // Always rescans, even a cached folder, and merges the items it finds over the
            // existing ones by ID.
            var scan = Task.Run(() => AddDictationsToCache(folderPath));
            if (waitForCompletion)
            {
                // Blocks the caller until the scan ends; Task.Wait rethrows a scan failure wrapped
                // in an AggregateException.
                scan.Wait();
            }
        }

        public void AddOrUpdateDictationCacheItem(Guid dictationId, string folderPath, DictationProperties dictationProperties)
        {
            var item = CreateCacheItem(folderPath, dictationProperties);
            // The ID passed in replaces the one read from the properties, so the item carries the
            // same key it is stored under.
            item.DictationID = dictationId;
            lock (_Folders)
            {
                // Creates the folder's entry without scanning when it is absent, after which
                // lookups treat that folder as cached.
                GetOrAddFolder(GetFolderKey(folderPath)).DictationCacheItems[dictationId] = item;
            }
        }

        /// <summary>
        /// Callers hold the lock on _Folders.
        /// </summary>
        private FolderCacheItem GetOrAddFolder(string folderKey)
        {
            if (!_Folders.TryGetValue(folderKey, out var folder))
            {
                folder = _Folders[folderKey] = new FolderCacheItem();
            }
            return folder;
        }

        private void AddDictationsToCacheIfMissing(string folderPath)
        {
            // The check and the scan are separate steps, so two callers can both scan an uncached
            // folder; merging by ID leaves one item per dictation either way.
            if (!IsCacheExistsForFolder(folderPath))
            {
                AddDictationsToCache(folderPath);
            }
        }

        private void AddDictationsToCache(string folderPath)
        {
            var names = new DictationFileNameHelper();
            var items = new List<DictationCacheItem>();
            // A missing directory still gets an empty folder entry below, so it counts as cached
            // afterwards.
            if (Directory.Exists(folderPath))
            {
                foreach (var propertiesFilePath in Directory.EnumerateFiles(folderPath, "*.xml"))
                {
                    try
                    {
                        // Takes a properties file only when it is properly named and its audio
                        // file exists, that is, the path without the trailing .xml; for X.wav.xml
                        // that is X.wav.
                        if (names.IsProperlyNamedXmlFile(propertiesFilePath) && File.Exists(propertiesFilePath.Substring(0, propertiesFilePath.Length - 4)))
                        {
                            items.Add(CreateCacheItem(folderPath, new DictationProperties(propertiesFilePath)));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be read is logged and skipped, and the scan goes on
                        // with the rest.
                        Trace.LogError("Cannot cache the dictation " + propertiesFilePath, ex);
                    }
                }
            }

            // Disk reads happen before the lock is taken, and the lock is held only to merge the
            // finished list.
            lock (_Folders)
            {
                var folder = GetOrAddFolder(GetFolderKey(folderPath));
                foreach (var item in items)
                {
                    // Overwrites an item with the same ID and keeps cached items that this scan
                    // did not find.
                    folder.DictationCacheItems[item.DictationID] = item;
                }
            }
        }

        private static DictationCacheItem CreateCacheItem(string folderPath, DictationProperties dictationProperties)
        {
            // The audio file name is the properties' FilePath name with its last extension
            // removed.
            var audioFileName = Path.GetFileNameWithoutExtension(dictationProperties.FilePath);
            var names = new DictationFileNameHelper();
            // HasAttachment is true when any file that DictationController lists for this audio
            // name is neither a properly named audio file nor a properly named XML file.
            // LastChangedDateTimeUtc is the write time of the properties' FilePath.
            return new DictationCacheItem
            {
                DictationID = dictationProperties.DictationID,
                AudioFileName = audioFileName,
                State = dictationProperties.State,
                HasAttachment = DictationController.I.GetDictationFileNames(folderPath, audioFileName).Any(name => !names.IsProperlyNamedAudioFile(name) && !names.IsProperlyNamedXmlFile(name)),
                Hierarchy = "",
                LastChangedDateTimeUtc = File.GetLastWriteTimeUtc(dictationProperties.FilePath)
            };
        }
    }
}
