/*
 * Specialises the shared settings retriever by fixing the worklist user role to NotSpecified, so
 * callers supply only the root and the user name.
 */
using Zentevik.GALNENIA.SpeechExec.Shared;
using Enterprise.ServiceCommon.Authentication;

namespace EMS.Impl.Helpers
{
    /// <summary>
    /// EMS Specific Settings Retriever.
    /// </summary>
    public class EMSSEERootSettingsRetriever : SEERootSettingsRetriever
    {
        public EMSSEERootSettingsRetriever(string seeRoot, string userName)
            : base(seeRoot, userName, enWorklistUserRoleEnum.NotSpecified)
        {
        }
    }
}
