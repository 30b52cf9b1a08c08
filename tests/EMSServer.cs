/*
 * Builds an isolated EMS host for one test. A GUID-named folder under the system temp path holds
 * SEERoot, with Users and SystemConfiguration, and Temp; beside them go a settings file with the
 * license server address and alice's speech service entry, and a directory file from
 * TestDirectory. The constructor then rewrites the process-wide appSettings, registers EMSStartup
 * behind an in-memory HttpClient, and opens WebDriveServer in a ServiceHost on a free loopback
 * port. Call reaches the service over SOAP with Basic credentials, PutBlob uploads through Web,
 * and Dispose aborts the host and deletes the folder. Because settings and the environment
 * variable are shared by the process, the most recently created server decides them.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Web.Http;
using EMS.Impl;
using EMS.Impl.RegionalService;
using SELive.Service.Web.Common.Types;
using SpExec.WebDrive.WebRole.Service;

namespace Security.Tests
{
    /// <summary>
    /// The EMS as its host joins it, for one test: a SEERoot, a temp root and a directory of its
    /// own, WebDriveServer in a ServiceHost on 127.0.0.1, and the Web API through HttpServer.
    /// alice (password "pw") is an author allowed to use mobile, with the speech service enabled.
    /// </summary>
    public sealed class EMSServer : IDisposable
    {
        /// <summary>
        /// The single quotes are turned into double quotes before writing, and {0} takes the
        /// license server port.
        /// </summary>
        public const string Settings = "<SpeechExecEnterpriseConfigurationRoot><EMSLicenseServer Address='127.0.0.1' Port='{0}'/><SpeechService>" +
            "<User Name='alice' Enabled='true' TranscriptionEnabled='true' MultiSpeakerTranscriptionEnabled='true' SpeechRecognitionEnabled='true' AllowedSRLanguageCodes='en-US;de-DE'/>" +
            "</SpeechService></SpeechExecEnterpriseConfigurationRoot>";

        private readonly ServiceHost _Host;
        private readonly Uri _Address;

        /// <summary>
        /// Tests that start no license listener use the default port.
        /// </summary>
        public EMSServer(int licenseServerPort = 1)
        {
            // A new GUID per instance keeps the folders of successive servers apart; Root is the
            // folder that Dispose deletes.
            Root = Path.Combine(Path.GetTempPath(), "ems-" + Guid.NewGuid());
            SEERoot = Path.Combine(Root, "SEERoot");
            TempRoot = Path.Combine(Root, "Temp");
            // CreateDirectory also creates SEERoot itself. Users is the folder whose absence the
            // structure step reports.
            Directory.CreateDirectory(Path.Combine(SEERoot, "Users"));
            Directory.CreateDirectory(Path.Combine(SEERoot, "SystemConfiguration"));
            // SettingsFilePath lies inside SystemConfiguration, so this write must come after the
            // directories are created.
            File.WriteAllText(SettingsFilePath, string.Format(Settings, licenseServerPort).Replace('\'', '"'));
            // This sets AD_DIRECTORY_FILE to a new directory file; the returned object is not
            // kept.
            TestDirectory.Write();

            // These writes go into the shared configuration, so they override whatever an earlier
            // test left, including DisableAuthorization, which is reset to false every time.
            SetAppSetting("SEERoot", SEERoot);
            SetAppSetting("CustomTempRootFolderPath", TempRoot);
            // This base points at the storage/{blob} route served by Web, so the tests can follow
            // upload and download tokens in process.
            SetAppSetting("StorageAccountBaseURL", "http://127.0.0.1/storage/");
            SetAppSetting("TestingRoutes.AuthorizedADGroups", "SEEAdminsRoot, Sales");
            SetAppSetting("TestingRoutes.DisableAuthorization", "false");

            var config = new HttpConfiguration();
            // Registers the routes on config; Web then sends its requests to them in process,
            // without a socket.
            EMSStartup.Register(config);
            Web = new HttpClient(new HttpServer(config));

            // The service listens on loopback at a port chosen at run time, and Call builds its
            // channels to this same address.
            _Address = new Uri("http://127.0.0.1:" + FreePort() + "/WebDriveServer.svc");
            _Host = new ServiceHost(typeof(WebDriveServer), _Address);
            // The empty relative address puts the endpoint at _Address itself.
            _Host.AddServiceEndpoint(typeof(ISELiveService), new BasicHttpBinding(), "");
            _Host.Open();
        }

        public string Root { get; }
        public string SEERoot { get; }
        public string TempRoot { get; }
        /// <summary>
        /// This path is computed from SEERoot on each use; tests delete and rewrite the file to
        /// drive the license setting steps.
        /// </summary>
        public string SettingsFilePath => Path.Combine(SEERoot, "SystemConfiguration", "SpeechExecEnterpriseConfigurationRoot.settings");
        public HttpClient Web { get; }

        /// <summary>
        /// The folder is not created here. WriteDictation creates it, and the license upload test
        /// checks that it stays absent.
        /// </summary>
        public string FinishedFolder(string user = "alice") => Path.Combine(SEERoot, "Users", user, "Finished");

        /// <summary>
        /// Changes the host's appSettings where Mono's configuration system keeps them (null removes the key).
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            // Reflection reaches the non-public ConfigurationSystem and its Configuration, so the
            // change lands in the same AppSettings collection that ConfigurationManager gives the
            // code under test. If a runtime lacks these properties, GetProperty returns null and
            // this line throws.
            var system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var settings = ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings;
            // Removing first makes the new value replace any old one, and removing a key that is
            // not there does nothing.
            settings.Remove(key);
            if (value != null)
            {
                settings.Add(key, value);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port. The listener is stopped
            // at once, so nothing holds the port when the number is returned.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// For user u and password p, the value is "Basic " followed by the Base64 of the UTF-8
        /// bytes of "u:p".
        /// </summary>
        public static string BasicAuthorization(string user, string password) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));

        /// <summary>
        /// Calls the service as a mobile client does, with HTTP Basic credentials.
        /// </summary>
        public T Call<T>(Func<ISELiveService, T> call, string user = "alice", string password = "pw")
        {
            // A new factory and channel are made for each call, and both are aborted in finally,
            // so a return or a fault leaves nothing open.
            var factory = new ChannelFactory<ISELiveService>(new BasicHttpBinding(), new EndpointAddress(_Address));
            var channel = factory.CreateChannel();
            try
            {
                // The scope makes OperationContext.Current this channel's outgoing context, so the
                // header set inside it applies only to the call made inside it.
                using (new OperationContextScope((IContextChannel)channel))
                {
                    var request = new HttpRequestMessageProperty();
                    request.Headers["Authorization"] = BasicAuthorization(user, password);
                    // HttpRequestMessageProperty puts the Authorization header on the HTTP request
                    // that carries the SOAP message.
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
                    return call(channel);
                }
            }
            finally
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
            }
        }

        public static WebDriveFileInfoWithHash FileInfo(string name, byte[] content)
        {
            // Hash is the MD5 of the content and Hierarchy is empty; the compare test builds both
            // client and server file lists from these.
            using (var md5 = MD5.Create())
            {
                return new WebDriveFileInfoWithHash { Name = name, Hash = md5.ComputeHash(content), Hierarchy = "" };
            }
        }

        /// <summary>
        /// Puts the content to the storage account in two blocks, then the block list.
        /// </summary>
        public void PutBlob(FileTransferToken token, byte[] content)
        {
            // The "&" parameters added below need the access signature to have already opened the
            // query string.
            var blobUri = token.StorageAccount + token.TransferId + token.AccessSignature;
            // Both block IDs are Base64 strings of equal length, and each is escaped before it
            // goes into the query.
            var blockIds = new[] { Convert.ToBase64String(Encoding.UTF8.GetBytes("block-0")), Convert.ToBase64String(Encoding.UTF8.GetBytes("block-1")) };
            // With 7 bytes, half is 3, so block 0 holds bytes 0 to 2 and block 1 holds the other 4
            // bytes, 3 to 6. With 1 byte, block 0 is empty and block 1 holds the byte.
            var half = content.Length / 2;
            for (var i = 0; i < 2; i++)
            {
                var block = new ByteArrayContent(content, i * half, i == 0 ? half : content.Length - half);
                Web.PutAsync(blobUri + "&comp=block&blockid=" + Uri.EscapeDataString(blockIds[i]), block).Result.EnsureSuccessStatusCode();
            }
            // The block list names both IDs in upload order. EnsureSuccessStatusCode throws on any
            // non-success status, so a refused put fails the test.
            var blockList = "<BlockList><Latest>" + string.Join("</Latest><Latest>", blockIds) + "</Latest></BlockList>";
            Web.PutAsync(blobUri + "&comp=blocklist", new StringContent(blockList)).Result.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            // Abort shuts the host down without waiting for calls still in progress.
            _Host.Abort();
            Web.Dispose();
            try
            {
                // An IOException, including one for a folder that is already gone, is ignored so
                // that disposal does not fail the test; the folder may then remain on disk.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
