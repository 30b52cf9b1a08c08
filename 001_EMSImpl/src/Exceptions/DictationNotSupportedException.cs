/*
 * Carries its own message; it maps to the NotSupported fault reason.
 */
using System;

namespace EMS.Impl.Exceptions
{
    public class DictationNotSupportedException : Exception
    {
        public DictationNotSupportedException(string message) : base(message)
        {
        }
    }
}
