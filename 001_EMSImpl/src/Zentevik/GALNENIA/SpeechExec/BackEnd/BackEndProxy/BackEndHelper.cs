using System;
using System.IO;
using Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy.DictationHistory;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy
{
    public class BackEndHelper
    {
        private const string DownloadedProperty = "DpmDownloadedDateTime";

        public static BackEndHelper I { get; } = new BackEndHelper();

        /// <summary>
        /// Records that the dictation came from the device in its history file
        /// ([HistoryFilesPath]\[DictationID].history), and marks its properties with the time of
        /// the first such download. Returns whether the properties changed.
        /// </summary>
        public bool AddDpmDownloadedDictationInformation(DictationProperties dictationProperties, string dictationName)
        {
            var now = DateTime.UtcNow.ToString("o");
            var historyFolderPath = ObjectFactory.GetInstance<IHistoryPathStrategy>().HistoryFilesPath;
            Directory.CreateDirectory(historyFolderPath);
            File.AppendAllText(Path.Combine(historyFolderPath, dictationProperties.DictationID + ".history"), now + "\tDownloaded from device\t" + dictationName + Environment.NewLine);

            if (dictationProperties[DownloadedProperty] != null)
            {
                return false;
            }

            dictationProperties[DownloadedProperty] = now;
            return true;
        }
    }
}
