/*
 * The reasons user validation can fail; Defender throws each of them.
 */
namespace EMS.Impl.Exceptions
{
    public enum UserValidationErrorReason
    {
        InvalidCredentials,
        NotAllowedToUseMobile,
        FailedToAuthenticateAtEMSLicenserServer,
    }
}
