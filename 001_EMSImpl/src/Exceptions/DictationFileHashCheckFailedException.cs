/*
 * Thrown when an uploaded file does not match its hash; it maps to the HashCheckFailed fault
 * reason.
 */
using System;

namespace EMS.Impl.Exceptions
{
    public class DictationFileHashCheckFailedException : Exception
    {
        public DictationFileHashCheckFailedException() : base("The uploaded file does not match its hash.")
        {
        }
    }
}
