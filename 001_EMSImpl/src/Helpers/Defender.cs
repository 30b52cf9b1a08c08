/*
 * Authenticates the caller of the current WCF request and checks that they may use the mobile
 * service. AuthenticateUser runs first: it parses the HTTP Basic Authorization header, validates
 * it against the directory through ADFunctionality, and only then stores UserName and Password.
 * CheckValidityOfConnectedDevice and the Finished and Archive folder paths all rely on that stored
 * UserName. Each failed check throws a UserValidationException carrying its reason.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using EMS.Impl.Exceptions;
using SpExec.Enterprise.ADSync.Common;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.Enterprise;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Enterprise.LicenseClient;

namespace EMS.Impl.Helpers
{
    /// <summary>
    /// Checks the mobile client behind the current WCF request: its HTTP Basic credentials
    /// against the directory, and whether the user may use mobile. Gives the user's folders under
    /// SEERoot: Users\[user]\Finished and Users\[user]\Archive.
    /// </summary>
    public class Defender
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public string FinishedFolderPath => GetUserFolderPath("Finished");
        public string ArchiveFolderPath => GetUserFolderPath("Archive");

        public void AuthenticateUser()
        {
            Trace.LogEnter("Defender", "AuthenticateUser");

            // Outside a WCF operation OperationContext.Current is null, so the credentials end up
            // null and the user is rejected.
            var request = OperationContext.Current?.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            var credentials = ParseBasicCredentials(request?.Headers["Authorization"]);
            // The directory is only asked when the header parsed into a name and a password.
            if (credentials == null || !ObjectFactory.GetInstance<ADFunctionality>().ValidateCredentials(credentials[0], credentials[1]))
            {
                throw new UserValidationException(UserValidationErrorReason.InvalidCredentials);
            }

            // Set only after validation succeeds, so a failed call leaves earlier values in place.
            UserName = credentials[0];
            Password = credentials[1];
        }

        /// <summary>
        /// Only the authors allowed to use mobile may upload, and only while the EMS license server
        /// grants the mobile service its license.
        /// </summary>
        public void CheckValidityOfConnectedDevice()
        {
            Trace.LogEnter("Defender", "CheckValidityOfConnectedDevice", "{0}", UserName);

            var emsUsers = ObjectFactory.GetInstance<ADFunctionality>().CollectEMSUsers();
            // Login names compare case-insensitively; a null user list or no match rejects the
            // user.
            if (emsUsers == null || !emsUsers.ValidUsers.Any(u => string.Equals(u.LoginName, UserName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new UserValidationException(UserValidationErrorReason.NotAllowedToUseMobile);
            }

            try
            {
                var settings = new ReadOnlyRepositorySettings(ObjectFactory.GetInstance<ConfigurationHelper>().SEERoot);
                // Any exception here, whether from reading the settings or from the license
                // request, is turned into FailedToAuthenticateAtEMSLicenserServer.
                new MobileServiceLicenseClient(settings.EMSLicenseServerAddress, settings.EMSLicenseServerPort, new TaskTimeoutProvider()).GetEMSLicenseInfo();
            }
            catch (Exception ex)
            {
                Trace.LogError("The EMS license server did not grant the license", ex);
                throw new UserValidationException(UserValidationErrorReason.FailedToAuthenticateAtEMSLicenserServer);
            }
        }

        /// <summary>
        /// The user name and password of an "Authorization: Basic ..." header, or null.
        /// </summary>
        public static string[] ParseBasicCredentials(string authorization)
        {
            const string scheme = "Basic ";
            // The scheme matches in any casing, so "basic " is accepted too.
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            try
            {
                // Splits at the first colon only, so user:pa:ss gives user and pa:ss; text with no
                // colon gives one part and so null.
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(scheme.Length).Trim())).Split(new[] { ':' }, 2);
                return credentials.Length == 2 ? credentials : null;
            }
            catch (FormatException)
            {
                // Invalid Base64 gives null instead of an exception.
                return null;
            }
        }

        private string GetUserFolderPath(string folderName)
        {
            return Path.Combine(ObjectFactory.GetInstance<ConfigurationHelper>().SEERoot, "Users", UserName, folderName);
        }
    }
}
