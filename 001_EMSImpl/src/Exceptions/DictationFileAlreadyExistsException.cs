using System;

namespace EMS.Impl.Exceptions
{
    public class DictationFileAlreadyExistsException : Exception
    {
        /// <param name="isInArchive">true when the existing dictation is in the Archive folder, false for the Finished folder.</param>
        public DictationFileAlreadyExistsException(bool isInArchive) : base("The dictation already exists on the server.")
        {
            IsInArchive = isInArchive;
        }

        public bool IsInArchive { get; }
    }
}
