using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EMS.Impl.CacheManagement;
using SELive.Service.Web.Common.Types;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    /// <summary>
    /// The dictation's files on disk, compared with what the client has.
    /// </summary>
    public class DictationController
    {
        public static DictationController I { get; } = new DictationController();

        /// <summary>
        /// The audio file, its properties file and the attachment: the files named like the audio
        /// file without its extension.
        /// </summary>
        public IEnumerable<string> GetDictationFileNames(string folderPath, string audioFileName)
        {
            var names = new DictationFileNameHelper();
            var baseName = Path.GetFileNameWithoutExtension(audioFileName);
            return Directory.EnumerateFiles(folderPath).Select(Path.GetFileName).Where(name =>
                string.Equals(name, audioFileName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(name, audioFileName + ".xml", StringComparison.OrdinalIgnoreCase) ||
                (string.Equals(Path.GetFileNameWithoutExtension(name), baseName, StringComparison.OrdinalIgnoreCase) && !names.IsProperlyNamedAudioFile(name) && !names.IsProperlyNamedXmlFile(name)));
        }

        public WebDriveFileInfoWithHash[] GetDictationFilesForDictationCacheItem(DictationCacheItem dictationCacheItem, string folderPath)
        {
            if (dictationCacheItem == null)
            {
                return new WebDriveFileInfoWithHash[0];
            }

            var dictationFolderPath = Path.Combine(folderPath, dictationCacheItem.Hierarchy);
            return GetDictationFileNames(dictationFolderPath, dictationCacheItem.AudioFileName)
                .Select(name => new WebDriveFileInfoWithHash { Name = name, Hash = FileHelper.ComputeHash(Path.Combine(dictationFolderPath, name)), Hierarchy = dictationCacheItem.Hierarchy })
                .ToArray();
        }

        /// <summary>
        /// Compares the client's original files with the server's: an original that is missing on
        /// the server or has another hash there has changed. The unchanged originals are reported
        /// only beside changed ones.
        /// </summary>
        public void CheckOriginalFilesMatching(WebDriveFileClientStatusForUpload[] clientFiles, WebDriveFileInfoWithHash[] serverFiles, out WebDriveFileInfoWithHash[] changedClientFiles, out WebDriveFileInfoWithHash[] unchangedClientFiles)
        {
            var originals = clientFiles.Where(c => c.OriginalFile != null).Select(c => c.OriginalFile).ToList();
            var changed = originals.Where(o => !serverFiles.Any(s => string.Equals(s.Name, o.Name, StringComparison.OrdinalIgnoreCase) && s.Hash.SequenceEqual(o.Hash))).ToArray();
            changedClientFiles = changed;
            unchangedClientFiles = changed.Length == 0 ? changed : originals.Except(changed).ToArray();
        }

        /// <summary>
        /// The new and changed files (uploaded, so they have an upload token) and the renamed
        /// ones (their name is not on the server).
        /// </summary>
        public List<WebDriveFileClientStatusForUploadWithToken> DetermineAllChangedFiles(WebDriveFileClientStatusForUploadWithToken[] clientFiles, WebDriveFileInfoWithHash[] serverFiles)
        {
            return clientFiles.Where(c => c.UploadToken != null || !serverFiles.Any(s => string.Equals(s.Name, c.CurrentFile.Name, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        public WebDriveFileInfoWithHash GetMatchingDictationFileByExtension(string fileName, WebDriveFileInfoWithHash[] serverFiles)
        {
            return serverFiles.FirstOrDefault(s => string.Equals(Path.GetExtension(s.Name), Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The properties of the dictation whose audio file (or properties file) is given.
        /// </summary>
        public DictationProperties GetDictationProperty(string dictationFilePath)
        {
            return new DictationProperties(dictationFilePath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? dictationFilePath : dictationFilePath + ".xml");
        }
    }
}
