using System;
using System.Net.Http;

namespace Zentevik.GALNENIA.SpeechExec.Enterprise.LicenseClient
{
    /// <summary>
    /// Asks the EMS license server for the mobile service's license: GET http://[address]:[port]/EMSLicenseInfo.
    /// </summary>
    public class MobileServiceLicenseClient
    {
        private readonly Uri _LicenseInfoUri;
        private readonly TaskTimeoutProvider _TimeoutProvider;

        public MobileServiceLicenseClient(string address, int port, TaskTimeoutProvider timeoutProvider)
        {
            _LicenseInfoUri = new UriBuilder(Uri.UriSchemeHttp, address, port, "EMSLicenseInfo").Uri;
            _TimeoutProvider = timeoutProvider;
        }

        /// <summary>
        /// The license information; throws when the server cannot be reached, does not answer in
        /// time or refuses the request.
        /// </summary>
        public string GetEMSLicenseInfo()
        {
            using (var client = new HttpClient())
            {
                var request = client.GetAsync(_LicenseInfoUri);
                if (!request.Wait(_TimeoutProvider.Timeout))
                {
                    throw new TimeoutException("The EMS license server did not answer within " + _TimeoutProvider.Timeout + ".");
                }

                using (var response = request.Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new InvalidOperationException("The EMS license server refused the request: " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    }
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
        }
    }
}
