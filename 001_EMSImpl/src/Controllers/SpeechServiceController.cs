/*
 * Decides from a user's speech service settings whether a dictation goes to the speech service. If
 * it does, it writes a small XML queue entry under the temp root. Settings are loaded anew from
 * SEERoot on each call. The entry stores the audio hash, so a later call with the same audio
 * leaves the entry alone.
 */
using System;
using System.IO;
using System.Xml.Linq;
using EMS.Impl.Helpers;
using Enterprise.ServiceCommon.Data;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace EMS.Impl.Controllers
{
    public class SpeechServiceController
    {
        public static SpeechServiceController I { get; } = new SpeechServiceController();

        public SpeechServiceSettings GetSpeechServiceSettings(string userName)
        {
            // Each call builds a new retriever for SEERoot and the user; nothing is kept between
            // calls.
            return new EMSSEERootSettingsRetriever(ObjectFactory.GetInstance<ConfigurationHelper>().SEERoot, userName).SpeechServiceSettings;
        }

        /// <summary>
        /// Queues the dictation for the speech service when the user has transcription or speech
        /// recognition enabled: an entry [temp root]\SpeechServiceQueue\[dictation ID].xml, written
        /// again only when the audio changed.
        /// </summary>
        public void SendDictationToUploadQueueIfNeeded(Guid dictationId, DictationProperties dictationProperties, string userName, string password, string dictationFilePath, byte[] audioHash)
        {
            var settings = GetSpeechServiceSettings(userName);
            // Queues only when the service is on and at least one of transcription or recognition
            // is on. Enabled with TS off and SR on proceeds; enabled with both off returns.
            if (!settings.IsSpeechServiceEnabled || !(settings.IsTSEnabled || settings.IsSREnabled))
            {
                return;
            }

            var configurationHelper = ObjectFactory.GetInstance<ConfigurationHelper>();
            var queueFolderPath = Path.Combine(configurationHelper.GetTempRootFolderPath(configurationHelper.TempRootFolderType), "SpeechServiceQueue");
            var entryPath = Path.Combine(queueFolderPath, dictationId + ".xml");
            // The hash is stored as Base64, the same form it is compared against in the entry's
            // AudioHash below.
            var hash = Convert.ToBase64String(audioHash);
            // Casting an absent AudioHash element to string gives null, which never equals the
            // hash, so such an entry is rewritten.
            if (File.Exists(entryPath) && (string)XDocument.Load(entryPath).Root.Element("AudioHash") == hash)
            {
                return;
            }

            // Creates the queue folder on first use; Save then replaces any existing entry that
            // had a different hash.
            Directory.CreateDirectory(queueFolderPath);
            new XElement("SpeechServiceUpload",
                new XElement("DictationID", dictationId),
                new XElement("UserName", userName),
                new XElement("DictationFilePath", dictationFilePath),
                new XElement("AudioHash", hash)).Save(entryPath);
        }
    }
}
