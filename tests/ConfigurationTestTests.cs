/*
 * Drives the configuration test endpoint at api/test through the in-memory Web API client of an
 * EMSServer, and checks which diagnostic steps run and what each reports. xUnit builds a new
 * instance for each test, so every test gets a fresh server wired to the port of a listener from
 * LicenseServerStandIn, and Dispose tears both down. Get builds the request with optional Basic
 * credentials. Results asserts the HTTP status and groups the JSON Results array by StepID, and
 * Result reads the single StepResult for one ID. Between calls the tests change app settings, the
 * settings file or SEERoot folders, then read the results again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class ConfigurationTestTests : IDisposable
    {
        private readonly HttpListener _LicenseServer;
        private readonly EMSServer _Server;

        public ConfigurationTestTests()
        {
            // The port is chosen first so that the license listener and the server's settings file
            // agree on it; EMSServer writes it into the Port attribute of EMSLicenseServer.
            var licensePort = EMSServer.FreePort();
            _LicenseServer = LicenseServerStandIn.Start(licensePort);
            _Server = new EMSServer(licensePort);
        }

        public void Dispose()
        {
            _Server.Dispose();
            _LicenseServer.Close();
        }

        private HttpResponseMessage Get(string user = "alice", string password = "pw")
        {
            // HttpServer handles the request in process, so the host in this URI is never
            // contacted and only the path selects the route.
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/test");
            // A null user sends no Authorization header at all, which is how the authorization
            // test makes an anonymous request.
            if (user != null)
            {
                request.Headers.Authorization = AuthenticationHeaderValue.Parse(EMSServer.BasicAuthorization(user, password));
            }
            return _Server.Web.SendAsync(request).Result;
        }

        /// <summary>
        /// The steps' results by step ID.
        /// </summary>
        private ILookup<string, JToken> Results(HttpStatusCode expectedStatus)
        {
            // The status is asserted before parsing, so a wrong status fails with a clear message
            // instead of a missing Results key. ToLookup keeps the keys in the order they first
            // appear, which the first test compares as the run order.
            var response = Get();
            Assert.Equal(expectedStatus, response.StatusCode);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result)["Results"].ToLookup(r => (string)r["StepID"]);
        }

        /// <summary>
        /// Single throws if the step ID is missing or repeated, so each read also asserts that the
        /// step ran exactly once.
        /// </summary>
        private static string Result(ILookup<string, JToken> results, string stepId) => (string)results[stepId].Single()["StepResult"];

        [Fact]
        public void Get_RunsEveryStep_AndReportsTheRefusedLicenseServer()
        {
            // The configuration here is complete and only the connect step is expected to fail,
            // yet the response is still 500.
            var results = Results(HttpStatusCode.InternalServerError);

            // The expected keys fix both the set of steps and their order: 901_ServerLocalTime
            // comes first, and 999_SEERootAccessible runs before the license steps even though its
            // number is the highest.
            Assert.Equal(new[] { "901_ServerLocalTime", "001_SEERootFoundInConfig", "005_SEERootExists", "010_SEERootStructureCorrect", "999_SEERootAccessible",
                "020_SEELicenseServerAddressFoundInConfig", "025_SEELicenseServerPortFoundInConfig", "030_SEELicenseServerCanConnect", "035_TempRootFolderAccessible" }, results.Select(g => g.Key));
            // The time step and the connect step are left out of the OK check, and the time step's
            // result is not asserted anywhere.
            Assert.All(results.Where(g => g.Key != "901_ServerLocalTime" && g.Key != "030_SEELicenseServerCanConnect"), g => Assert.Equal("OK", Result(results, g.Key)));
            Assert.Equal("FAIL", Result(results, "030_SEELicenseServerCanConnect"));
            Assert.Contains("403", (string)results["030_SEELicenseServerCanConnect"].Single()["StepDescription"]);
            // The custom temp root is TempRoot, which EMSServer sets as CustomTempRootFolderPath.
            Assert.Contains("Custom: " + _Server.TempRoot + " is accessible", (string)results["035_TempRootFolderAccessible"].Single()["StepDescription"]);
        }

        [Fact]
        public void AFailedBasicStep_StopsBeforeTheLicenseSteps()
        {
            // Removing SEERoot makes the first three steps fail together, and
            // 999_SEERootAccessible is then absent, so a failed basic step ends the run early.
            EMSServer.SetAppSetting("SEERoot", null);
            var results = Results(HttpStatusCode.InternalServerError);
            Assert.Equal(new[] { "FAIL", "FAIL", "FAIL" }, new[] { "001_SEERootFoundInConfig", "005_SEERootExists", "010_SEERootStructureCorrect" }.Select(id => Result(results, id)));
            Assert.False(results.Contains("999_SEERootAccessible"));

            // Restoring the setting and deleting only Users leaves the root in place, so 005
            // passes while the description of 010 names the missing folder.
            EMSServer.SetAppSetting("SEERoot", _Server.SEERoot);
            Directory.Delete(Path.Combine(_Server.SEERoot, "Users"));
            results = Results(HttpStatusCode.InternalServerError);
            Assert.Equal("OK", Result(results, "005_SEERootExists"));
            Assert.Contains("Users", (string)results["010_SEERootStructureCorrect"].Single()["StepDescription"]);
        }

        [Fact]
        public void LicenseServerSettings_AreChecked()
        {
            // Without the settings file, 999_SEERootAccessible fails and none of the license steps
            // run.
            File.Delete(_Server.SettingsFilePath);
            var results = Results(HttpStatusCode.InternalServerError);
            Assert.Equal("FAIL", Result(results, "999_SEERootAccessible"));
            Assert.False(results.Contains("020_SEELicenseServerAddressFoundInConfig"));

            // This file has no Address attribute, and its port 70000 is above 65535, the largest
            // TCP port, so both 020 and 025 fail; 035 still runs and passes, so license failures
            // do not cut off the temp check.
            File.WriteAllText(_Server.SettingsFilePath, "<Root><EMSLicenseServer Port='70000'/></Root>".Replace('\'', '"'));
            results = Results(HttpStatusCode.InternalServerError);
            Assert.Equal("FAIL", Result(results, "020_SEELicenseServerAddressFoundInConfig"));
            Assert.Equal("FAIL", Result(results, "025_SEELicenseServerPortFoundInConfig"));
            Assert.Equal("OK", Result(results, "035_TempRootFolderAccessible"));

            // With the address present but no Port attribute, the port step's description must say
            // that the value cannot be read.
            File.WriteAllText(_Server.SettingsFilePath, "<Root><EMSLicenseServer Address='127.0.0.1'/></Root>".Replace('\'', '"'));
            Assert.Contains("cannot be read", (string)Results(HttpStatusCode.InternalServerError)["025_SEELicenseServerPortFoundInConfig"].Single()["StepDescription"]);
        }

        [Fact]
        public void ACustomTempFolderThatIsNotSet_IsSkipped()
        {
            // With CustomTempRootFolderPath removed, the custom check is skipped while the check
            // of the system temp path plus EMS still runs; the entries in the description are
            // separated by "; ".
            EMSServer.SetAppSetting("CustomTempRootFolderPath", null);
            var description = (string)Results(HttpStatusCode.InternalServerError)["035_TempRootFolderAccessible"].Single()["StepDescription"];
            Assert.Contains("Custom: Skipped; ", description);
            Assert.Contains("SystemTemp: " + Path.Combine(Path.GetTempPath(), "EMS") + " is accessible; ", description);
        }

        [Fact]
        public void OnlyMembersOfTheAuthorizedGroups_AreLetThrough()
        {
            // tina gives the right password but is in neither SEEAdminsRoot nor Sales, the groups
            // set in TestingRoutes.AuthorizedADGroups, so she gets 401. admin is let through, and
            // the 500 is the failing-step result, not an authorization error.
            Assert.Equal(HttpStatusCode.Unauthorized, Get("tina").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Get("alice", "wrong").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Get(null).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, Get("admin").StatusCode);

            // With authorization disabled, even a request without credentials reaches the steps.
            EMSServer.SetAppSetting("TestingRoutes.DisableAuthorization", "true");
            Assert.Equal(HttpStatusCode.InternalServerError, Get(null).StatusCode);
        }
    }
}
