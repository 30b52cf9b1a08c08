using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using EMS.Impl.RegionalService.Faults;
using SELive.SELiveBroker.Service.Faults;
using SELive.Service.Web.Common.Types;
using Xunit;

namespace Security.Tests
{
    public class WebDriveServerTests : IDisposable
    {
        private readonly EMSServer _Server = new EMSServer();
        private readonly Guid _FolderId = Guid.NewGuid();

        public void Dispose() => _Server.Dispose();

        private static byte[] Properties(Guid dictationId, string extra = "") =>
            Encoding.UTF8.GetBytes($"<DictationProperties><DictationID>{dictationId}</DictationID><State>Finished</State>{extra}</DictationProperties>");

        /// <summary>
        /// Uploads the files as a client does: begin, the blocks of each file that has a token, end.
        /// </summary>
        private void Upload(Guid dictationId, params (string name, byte[] content, WebDriveFileInfoWithHash original)[] files)
        {
            var status = files.Select(f => new WebDriveFileClientStatusForUpload { OriginalFile = f.original, CurrentFile = EMSServer.FileInfo(f.name, f.content) }).ToArray();
            var results = _Server.Call(s => s.BeginUploadDictation(dictationId, _FolderId, status));
            var withTokens = files.Select((f, i) => new WebDriveFileClientStatusForUploadWithToken
            {
                OriginalFile = f.original,
                CurrentFile = status[i].CurrentFile,
                UploadToken = results.SingleOrDefault(r => r.Name == f.name)?.UploadToken
            }).ToArray();
            foreach (var file in withTokens.Where(f => f.UploadToken != null))
            {
                var token = _Server.Call(s => s.GetBlobReferenceForUpload(_FolderId, file.UploadToken.TransferId));
                _Server.PutBlob(token, files.Single(f => f.name == file.CurrentFile.Name).content);
            }
            _Server.Call(s => { s.EndUploadDictation(dictationId, _FolderId, _FolderId, withTokens, new WebDriveFileClientStatusForUploadWithToken[0]); return 0; });
        }

        [Fact]
        public void Smoke()
        {
            var id = Guid.NewGuid();
            Upload(id, ("rec1.wav", new byte[] { 1, 2, 3, 4, 5 }, null), ("rec1.wav.xml", Properties(id), null), ("rec1.pdf", new byte[] { 9, 9 }, null));
            Assert.True(File.Exists(Path.Combine(_Server.FinishedFolder(), "rec1.wav")));
        }
    }
}
