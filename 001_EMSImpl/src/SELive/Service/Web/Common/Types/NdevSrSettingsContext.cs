/*
 * GetNdevSrSettings' answer: whether the feature is on, plus the preferred and the supported
 * language codes, each as one string.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class NdevSrSettingsContext
    {
        [DataMember]
        public bool IsNdevSrEnabled { get; set; }

        [DataMember]
        public string PreferredNdevLanguageCodes { get; set; }

        [DataMember]
        public string SupportedNdevLanguageCodes { get; set; }
    }
}
