using System.IO;
using System.Xml.Linq;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.Enterprise
{
    /// <summary>
    /// Reads SEERoot's settings file, SystemConfiguration\SpeechExecEnterpriseConfigurationRoot.settings:
    /// &lt;SpeechExecEnterpriseConfigurationRoot&gt;&lt;EMSLicenseServer Address="" Port="" /&gt;
    /// &lt;SpeechService&gt;&lt;User Name="" Enabled="" TranscriptionEnabled="" MultiSpeakerTranscriptionEnabled=""
    /// SpeechRecognitionEnabled="" AllowedSRLanguageCodes="a;b" /&gt;&lt;/SpeechService&gt;&lt;/SpeechExecEnterpriseConfigurationRoot&gt;
    /// </summary>
    public class ReadOnlyRepositorySettings
    {
        public ReadOnlyRepositorySettings(string seeRoot)
        {
            Settings = XDocument.Load(Path.Combine(seeRoot, @"SystemConfiguration\SpeechExecEnterpriseConfigurationRoot.settings")).Root;
        }

        protected XElement Settings { get; }

        public string EMSLicenseServerAddress => (string)Settings.Element("EMSLicenseServer")?.Attribute("Address");

        /// <summary>
        /// Throws when the port is missing or not a number.
        /// </summary>
        public int EMSLicenseServerPort => (int)Settings.Element("EMSLicenseServer").Attribute("Port");
    }
}
