/*
 * Checks that a SEERoot folder is usable in two steps: ConfigurationHelper.ValidateSEERoot first,
 * then the SystemConfiguration and Users subfolders. A failed step throws
 * DirectoryNotFoundException.
 */
using System.IO;
using System.Linq;
using EMS.Impl.Helpers;
using SEEConfigServiceForIIS.Enums;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace SEEConfigServiceForIIS.Helpers
{
    public class SEERootDirHelper
    {
        private static readonly string[] RootFolders = { "SystemConfiguration", "Users" };

        /// <summary>
        /// Throws DirectoryNotFoundException, naming what is missing, when the element's folders are not there.
        /// </summary>
        public void ValidateSEERootDirectoryElement(string seeRoot, SEERootDirElementEnum element)
        {
            if (!ObjectFactory.GetInstance<ConfigurationHelper>().ValidateSEERoot(seeRoot))
            {
                throw new DirectoryNotFoundException("SEERoot folder not found: " + seeRoot);
            }

            // Collects every missing folder, so one exception names them all; with only Users
            // absent the message lists just Users.
            var missing = RootFolders.Where(folder => !Directory.Exists(Path.Combine(seeRoot, folder))).ToArray();
            if (missing.Length > 0)
            {
                throw new DirectoryNotFoundException("SEERoot lacks the folders: " + string.Join(", ", missing));
            }
        }
    }
}
