/*
 * Thrown for a dictation the server no longer has; it maps to the DeletedOnServer fault reason.
 */
using System;

namespace EMS.Impl.Exceptions
{
    public class DictationDeletedOnServerException : Exception
    {
        public DictationDeletedOnServerException() : base("The dictation was deleted on the server.")
        {
        }
    }
}
