/*
 * GetTranscriptionServiceAccountSettings' answer: one flag for transcription and one for
 * multi-speaker transcription.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class TranscriptionServiceAccountSettingsContext
    {
        [DataMember]
        public bool IsTranscriptionServiceEnabled { get; set; }

        [DataMember]
        public bool IsMultiSpeakerTranscriptionEnabled { get; set; }
    }
}
