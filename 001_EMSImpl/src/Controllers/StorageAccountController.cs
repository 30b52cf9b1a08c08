using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace EMS.Impl.Controllers
{
    /// <summary>
    /// The storage account that FileTransferToken sends clients to, in Azure blob storage's
    /// request forms; the access signature is the transfer ID, and only a transfer whose folder
    /// exists is served.
    /// </summary>
    public class StorageAccountController : ApiController
    {
        /// <summary>
        /// Put Block (comp=block&amp;blockid=...), stored encrypted, and Put Block List (comp=blocklist).
        /// </summary>
        public async Task<HttpResponseMessage> Put(string accessSignature, string comp, string blockid = null)
        {
            if (!IsOpenTransfer(accessSignature))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            var content = await Request.Content.ReadAsByteArrayAsync();
            if (comp == "block" && !string.IsNullOrEmpty(blockid))
            {
                FileChunkHelper.SaveEncryptedChunk(accessSignature, blockid, content);
            }
            else if (comp == "blocklist")
            {
                File.WriteAllBytes(new DictationFileNameHelper().GetDictationBlockListFilePath(accessSignature), content);
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest);
            }

            return Request.CreateResponse(HttpStatusCode.Created);
        }

        /// <summary>
        /// Get Blob: the file that the download transfer's info file names.
        /// </summary>
        public HttpResponseMessage Get(string accessSignature)
        {
            var infoFilePath = IsOpenTransfer(accessSignature) ? new DictationFileNameHelper().GetDictationInfoFilePath(accessSignature) : null;
            if (infoFilePath == null || !File.Exists(infoFilePath))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden);
            }

            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StreamContent(File.OpenRead(File.ReadAllText(infoFilePath)));
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }

        private static bool IsOpenTransfer(string transferId)
        {
            return Guid.TryParse(transferId, out _) && Directory.Exists(new DictationFileNameHelper().GetDictationChunkFileDir(transferId));
        }
    }
}
