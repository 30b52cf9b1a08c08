using System;
using SELive.Service.Web.Common.Types;

namespace EMS.Impl.Exceptions
{
    /// <summary>
    /// The client's original files no longer match the server's: ChangedFiles are the client's
    /// originals that changed or went away on the server, UnchangedFiles those that still match.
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
