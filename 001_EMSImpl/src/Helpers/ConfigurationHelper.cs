/*
 * Reads the EMS settings from appSettings on every access, with nothing cached. It supplies the
 * temp root folder path and offers checks for SEERoot and for that folder.
 */
using System.Configuration;
using System.IO;
using EMS.Impl.Data;
using Enterprise.ServiceCommon.Data;
using SpeechService.Common.Enums;

namespace EMS.Impl.Helpers
{
    /// <summary>
    /// The EMS's settings, read from the host's appSettings.
    /// </summary>
    public class ConfigurationHelper
    {
        private const string CustomTempRootFolderPathKey = "CustomTempRootFolderPath";

        public static string GetBaseURL(EMSUrlType urlType)
        {
            // The key is the enum name plus BaseURL, for example StorageAccountBaseURL. A missing
            // key throws; an empty value is returned as is.
            return ConfigurationManager.AppSettings[urlType + "BaseURL"] ?? throw new ConfigurationErrorsException("The " + urlType + "BaseURL setting is missing.");
        }

        public string SEERoot => ConfigurationManager.AppSettings["SEERoot"] ?? throw new ConfigurationErrorsException("The SEERoot setting is missing.");

        /// <summary>
        /// Custom when the CustomTempRootFolderPath setting names a folder.
        /// </summary>
        public TempRootFolderType TempRootFolderType =>
            string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[CustomTempRootFolderPathKey]) ? TempRootFolderType.SystemTemp : TempRootFolderType.Custom;

        public string GetTempRootFolderPath(TempRootFolderType tempRootFolderType)
        {
            // Custom returns the setting unchanged; otherwise the path is an EMS subfolder of
            // Path.GetTempPath().
            return tempRootFolderType == TempRootFolderType.Custom
                ? ConfigurationManager.AppSettings[CustomTempRootFolderPathKey]
                : Path.Combine(Path.GetTempPath(), "EMS");
        }

        public bool ValidateSEERoot(string seeRoot)
        {
            // False for a null, empty or whitespace path, or for one that is not an existing
            // directory.
            return !string.IsNullOrWhiteSpace(seeRoot) && Directory.Exists(seeRoot);
        }

        /// <summary>
        /// A temp root folder is valid when it exists or can be created.
        /// </summary>
        public TempRootFolderValidationResult ValidateSpecificTempRootFolderPath(TempRootFolderType tempRootFolderType)
        {
            var result = new TempRootFolderValidationResult { TempRootFolderPath = GetTempRootFolderPath(tempRootFolderType) };
            try
            {
                // Succeeds for an existing folder too; any failure, such as an empty custom path
                // or denied access, marks the result unsuccessful.
                Directory.CreateDirectory(result.TempRootFolderPath);
                result.Successful = true;
            }
            catch
            {
                result.Successful = false;
            }
            return result;
        }
    }
}
