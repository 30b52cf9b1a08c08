/*
 * Worklist user roles, with NotSpecified as the single declared value.
 */
namespace Enterprise.ServiceCommon.Authentication
{
    public enum enWorklistUserRoleEnum
    {
        NotSpecified,
    }
}
