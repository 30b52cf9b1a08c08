/*
 * Maps exceptions raised in the broker to typed WCF faults so a client can tell failure kinds
 * apart by fault contract. A user validation failure becomes an authentication fault, which
 * carries a specific error code only when authentication at the licenser server failed. A
 * configuration error becomes a no-suitable-service fault. Anything else falls through to an
 * unexpected fault that carries the exception message as its reason.
 */
using EMS.Impl.Exceptions;
using Zentevik.GALNENIA.SpeechExec;
using SELive.SELiveBroker.Service;
using SELive.SELiveBroker.Service.Faults;
using System;
using System.Configuration;
using System.ServiceModel;

namespace EMS.Impl.Helpers
{
    internal class BrokerErrorHelper
    {
        /// <summary>
        /// Converts any exception to a WCF fault exception.
        /// </summary>
        /// <param name="ex">The original exception</param>
        /// <returns>The WCF fault exception with the matching fault type associated.</returns>
        public static FaultException CreateFaultForException(Exception ex)
        {
            Trace.LogEnter("BrokerErrorHelper", "CreateFaultForException");

            if (ex is UserValidationException userValidationException)
            {
                var fault = userValidationException.ValidationErrorReason == UserValidationErrorReason.FailedToAuthenticateAtEMSLicenserServer ? new AuthenticationFault(AuthenticationErrors.EMSLicenseAuthenticationFailed) : new AuthenticationFault();
                return new FaultException<AuthenticationFault>(fault);
            }

            if (ex is ConfigurationErrorsException)
            {
                return new FaultException<NoSuitableServiceFoundFault>(new NoSuitableServiceFoundFault());
            }

            return CreateFaultForUnexpectedException(ex);
        }

        private static FaultException CreateFaultForUnexpectedException(Exception ex)
        {
            Trace.LogEnter("RegionalErrorHelper", "CreateFaultForUnexpectedException");

            // Only the exception message reaches the client, as the fault reason; the stack trace
            // and any inner exceptions are not placed in the fault.
            return new FaultException<UnexpectedFault>(new UnexpectedFault(), new FaultReason(ex.Message));
        }
    }
}
