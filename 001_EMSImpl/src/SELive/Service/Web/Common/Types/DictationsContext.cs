/*
 * Wraps the DictationInfo array that GetDictationsInfo returns in one contract.
 */
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class DictationsContext
    {
        [DataMember]
        public DictationInfo[] DictationInfos { get; set; }
    }
}
