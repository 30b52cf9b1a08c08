/*
 * GetDictationsInfo's answer per dictation: its ID, whether it has an attachment, and its state as
 * a plain int.
 */
using System;
using System.Runtime.Serialization;

namespace SELive.Service.Web.Common.Types
{
    [DataContract]
    public class DictationInfo
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public bool HasAttachment { get; set; }

        [DataMember]
        public int State { get; set; }
    }
}
