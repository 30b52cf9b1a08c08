/*
 * Thrown when the dictation folder is missing; it maps to the FolderNotFound fault reason.
 */
using System;

namespace EMS.Impl.Exceptions
{
    public class FolderNotFoundException : Exception
    {
        public FolderNotFoundException() : base("The dictation folder was not found and cannot be created.")
        {
        }
    }
}
