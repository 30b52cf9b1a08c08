namespace Enterprise.ServiceCommon.Data
{
    /// <summary>
    /// A user's speech service settings: transcription (TS) and speech recognition (SR).
    /// </summary>
    public class SpeechServiceSettings
    {
        public bool IsSpeechServiceEnabled { get; set; }
        public bool IsTSEnabled { get; set; }
        public bool IsMultiSpeakerTSEnabled { get; set; }
        public bool IsSREnabled { get; set; }
        public string[] AllowedSRLanguageCodes { get; set; }
    }
}
