using System;
using SELive.Service.Web.Common.Types;

namespace EMS.Impl.Exceptions
{
    /// <summary>
    /// The client's original files no longer match the server's: ChangedFiles changed or went away
    /// on the server (or are server files the client does not know), UnchangedFiles still match.
    /// </summary>
    public class DictationChangedOnServerException : Exception
    {
        public DictationChangedOnServerException(WebDriveFileInfoWithHash[] changedFiles, WebDriveFileInfoWithHash[] unchangedFiles)
            : base("The dictation was changed on the server.")
        {
            ChangedFiles = changedFiles;
            UnchangedFiles = unchangedFiles;
        }

        public WebDriveFileInfoWithHash[] ChangedFiles { get; }
        public WebDriveFileInfoWithHash[] UnchangedFiles { get; }
    }
}
