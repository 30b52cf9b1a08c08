/*
 * Thrown when a dictation file is missing; it maps to the FileNotFound fault reason.
 */
using System;

namespace EMS.Impl.Exceptions
{
    public class DictationFileNotFoundException : Exception
    {
        public DictationFileNotFoundException() : base("The dictation file was not found.")
        {
        }
    }
}
