/*
 * Settings types for overriding directory group names: ADGroupOverride wraps
 * ADGroupOverrideSettings, which holds an enable flag, four mandatory root names and two optional
 * names. The types carry no logic, and every property is a plain settable value.
 */
using Zentevik.GALNENIA.SpeechExec.Internal;
using System.DirectoryServices.AccountManagement;

namespace SpExec.Enterprise.ADSync.Common
{
    public class ADGroupOverride
    {
        public ADGroupOverrideSettings ADGroupOverrideSettings { set; get; }
    }

    public class ADGroupOverrideSettings
    {
        /// <summary>
        /// The overrides take effect only when this is true.
        /// </summary>
        public bool groupNameOverrideEnabled { set; get; }
        /// <summary>
        /// Null unless assigned; nothing here creates a default instance.
        /// </summary>
        public MandatoryOverrideGroupNames mandatoryOverrideGroupNames { set; get; }
        public OptionalOverrideGroupNames optionalOverrideGroupNames { set; get; }
    }

    public class MandatoryOverrideGroupNames
    {
        public string Root { set; get; }
        public string AdminRoot { set; get; }
        public string AuthorsRoot { set; get; }
        public string TranscriptionistsRoot { set; get; }
    }

    public class OptionalOverrideGroupNames
    {
        public string StatisticsUsersRoot { set; get; }
        public string AuthorsAllowedToUseMobile { set; get; }
    }
}
