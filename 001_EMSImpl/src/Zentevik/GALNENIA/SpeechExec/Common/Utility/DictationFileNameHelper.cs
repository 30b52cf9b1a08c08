using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EMS.Impl.Helpers;
using SELive.Service.Web.Common.Types;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// A dictation is an audio file, its properties file "[audio file name].xml" beside it, and at
    /// most one attachment. A transfer keeps its files in its own folder under the temp root.
    /// </summary>
    public class DictationFileNameHelper
    {
        private static readonly string[] AudioExtensions = { ".dss", ".ds2", ".wav", ".mp3", ".m4a", ".amr" };

        public bool IsProperlyNamedAudioFile(string fileName)
        {
            return AudioExtensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);
        }

        public bool IsProperlyNamedXmlFile(string fileName)
        {
            return fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && IsProperlyNamedAudioFile(Path.GetFileNameWithoutExtension(fileName));
        }

        /// <summary>
        /// The transfer's folder; a transfer ID is a Guid.
        /// </summary>
        public string GetDictationChunkFileDir(string transferId)
        {
            var configurationHelper = ObjectFactory.GetInstance<ConfigurationHelper>();
            return Path.Combine(configurationHelper.GetTempRootFolderPath(configurationHelper.TempRootFolderType), "Transfers", Guid.Parse(transferId).ToString());
        }

        public string GetDictationBlockListFilePath(string transferId) => Path.Combine(GetDictationChunkFileDir(transferId), "BlockList.xml");

        /// <summary>
        /// A download transfer's file: it holds the path of the file to download.
        /// </summary>
        public string GetDictationInfoFilePath(string transferId) => Path.Combine(GetDictationChunkFileDir(transferId), "DictationInfo.txt");

        public string GetDictationBlockFilePath(string transferId, string blockId) =>
            Path.Combine(GetDictationChunkFileDir(transferId), BitConverter.ToString(Encoding.UTF8.GetBytes(blockId)).Replace("-", "") + ".block");

        /// <summary>
        /// The audio file first, then the properties file, then the rest.
        /// </summary>
        public List<T> SortEndUploadFiles<T>(List<T> files) where T : WebDriveFileClientStatusForUpload
        {
            return files.OrderBy(f => IsProperlyNamedAudioFile(f.CurrentFile.Name) ? 0 : IsProperlyNamedXmlFile(f.CurrentFile.Name) ? 1 : 2).ToList();
        }
    }
}
