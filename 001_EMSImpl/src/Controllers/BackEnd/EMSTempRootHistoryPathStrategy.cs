/*
 * Gives the dictation history folder as a DictationHistory subfolder of the configured temp root
 * folder.
 */
using System.IO;
using EMS.Impl.Helpers;
using Zentevik.GALNENIA.SpeechExec.BackEnd.BackEndProxy.DictationHistory;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace EMS.Impl.Controllers.BackEnd
{
    public class EMSTempRootHistoryPathStrategy : IHistoryPathStrategy
    {
        public string HistoryFilesPath
        {
            get
            {
                // The helper is looked up on every read, so a change in the temp root folder type
                // shows up in the next path.
                var configurationHelper = ObjectFactory.GetInstance<ConfigurationHelper>();
                return Path.Combine(configurationHelper.GetTempRootFolderPath(configurationHelper.TempRootFolderType),
                    "DictationHistory");
            }
        }
    }
}
