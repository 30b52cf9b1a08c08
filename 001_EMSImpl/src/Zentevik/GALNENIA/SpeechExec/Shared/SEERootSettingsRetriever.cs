/*
 * Adds a per-user view to the settings reader: SpeechServiceSettings looks up the user's name
 * among the SpeechService User elements and turns that element's attributes into flags and a
 * language list.
 */
using System;
using System.Linq;
using Enterprise.ServiceCommon.Authentication;
using Enterprise.ServiceCommon.Data;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.Enterprise;

namespace Zentevik.GALNENIA.SpeechExec.Shared
{
    /// <summary>
    /// SEERoot's settings as one user sees them.
    /// </summary>
    public class SEERootSettingsRetriever : ReadOnlyRepositorySettings
    {
        private readonly string _UserName;

        public SEERootSettingsRetriever(string seeRoot, string userName, enWorklistUserRoleEnum userRole) : base(seeRoot)
        {
            _UserName = userName;
        }

        /// <summary>
        /// The user's speech service settings; a user the settings do not list has none enabled.
        /// </summary>
        public SpeechServiceSettings SpeechServiceSettings
        {
            get
            {
                // user stays null when the SpeechService element is missing or no User's Name
                // matches, ignoring case; with several matches the first one counts.
                var user = Settings.Element("SpeechService")?.Elements("User")
                    .FirstOrDefault(u => string.Equals((string)u.Attribute("Name"), _UserName, StringComparison.OrdinalIgnoreCase));
                // A missing attribute falls back to false, while a present one that is not a
                // boolean makes the cast throw. AllowedSRLanguageCodes "de-DE;;en-US" gives two
                // codes; if the attribute is absent, the array is empty.
                return new SpeechServiceSettings
                {
                    IsSpeechServiceEnabled = (bool?)user?.Attribute("Enabled") ?? false,
                    IsTSEnabled = (bool?)user?.Attribute("TranscriptionEnabled") ?? false,
                    IsMultiSpeakerTSEnabled = (bool?)user?.Attribute("MultiSpeakerTranscriptionEnabled") ?? false,
                    IsSREnabled = (bool?)user?.Attribute("SpeechRecognitionEnabled") ?? false,
                    AllowedSRLanguageCodes = ((string)user?.Attribute("AllowedSRLanguageCodes") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                };
            }
        }
    }
}
