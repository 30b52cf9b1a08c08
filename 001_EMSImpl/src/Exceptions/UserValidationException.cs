/*
 * Carries why user validation failed; the message appends the reason's name, for example "User
 * validation failed: InvalidCredentials".
 */
using System;

namespace EMS.Impl.Exceptions
{
    public class UserValidationException : Exception
    {
        public UserValidationException(UserValidationErrorReason validationErrorReason) : base("User validation failed: " + validationErrorReason)
        {
            ValidationErrorReason = validationErrorReason;
        }

        public UserValidationErrorReason ValidationErrorReason { get; }
    }
}
