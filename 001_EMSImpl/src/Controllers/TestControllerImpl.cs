/*
 * Runs a configuration self-check on HTTP GET and returns every step result gathered so far, as a
 * success or failure response built by TestHelper. Get records the server local time first, then
 * runs the basic SEERoot checks, and only if none of these failed does it run the License Server
 * and temp folder checks. Each check is a private method returning a TestStepResult, wrapped in a
 * TestStep with its ID and run through TestHelper.ValidateConfiguration in list order. The License
 * Server checks share instance fields: one step creates the settings reader, and later steps read
 * it and fill the address and port used to connect.
 */
using Enterprise.ServiceCommon.Authentication;
using Enterprise.ServiceCommon.ConfigurationTest;
using EMS.Impl.Data;
using EMS.Impl.Helpers;
using EMS.Impl.Properties;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.Enterprise;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Enterprise.LicenseClient;
using Zentevik.GALNENIA.SpeechExec;
using Newtonsoft.Json.Linq;
using SEEConfigServiceForIIS.Enums;
using SEEConfigServiceForIIS.Helpers;
using SpeechService.Common.Enums;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace EMS.Impl.Controllers
{
    [AuthorizeWithGroupNamesWithDisableOption("TestingRoutes.AuthorizedADGroups", "TestingRoutes.DisableAuthorization")]
    public class TestControllerImpl : ApiController
    {
        /// <summary>
        /// Label passed to both the success and failure response builders.
        /// </summary>
        private const string ServiceName = "Mobile service";

        /// <summary>
        /// Name of the appSettings key whose value is the SEERoot folder path.
        /// </summary>
        private const string SEERoot = "SEERoot";
        private const string CustomTempRootFolderPath = "CustomTempRootFolderPath";

        /// <summary>
        /// Step IDs carry a numeric prefix; this class only sets and reports them, so any
        /// ordering of results by ID happens outside this class.
        /// </summary>
        private const string StepIDSEERootFoundInConfig = "001_SEERootFoundInConfig";
        private const string StepIDSEERootExists = "005_SEERootExists";
        private const string StepIDSEERootStructureCorrect = "010_SEERootStructureCorrect";
        private const string StepIDSEERootAccessible = "999_SEERootAccessible";
        private const string StepIDLicenseServerAddressFoundInConfig = "020_SEELicenseServerAddressFoundInConfig";
        private const string StepIDLicenseServerPortFoundInConfig = "025_SEELicenseServerPortFoundInConfig";
        private const string StepIDLicenseServerCanConnect = "030_SEELicenseServerCanConnect";
        private const string StepIDTempRootFolderAccessible = "035_TempRootFolderAccessible";
        private const string StepIDServerFileVersion = "902_ServerFileVersion";
        private const string StepIDServerLocalTime = "901_ServerLocalTime";

        /// <summary>
        /// Set only by ValidateSEERootAccessibility; the address and port steps read from it, so it
        /// stays null if that step failed before creating it.
        /// </summary>
        private ReadOnlyRepositorySettings _SEERootSettingsRetriever;
        /// <summary>
        /// Filled by ValidateLicenseServerAddress and used by ValidateLicenseServerConnection, so
        /// the address step must run before the connection step.
        /// </summary>
        private string _LicenseServerAddress;
        /// <summary>
        /// Filled by ValidateLicenseServerPort; keeps its default of 0 if reading the port threw.
        /// </summary>
        private int _LicenseServerPort;

        public HttpResponseMessage Get()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(Get));

            try
            {
                List<TestResult> configurationTestResult = new List<TestResult>();

                // 0. report Server Local Time
                configurationTestResult.Add(
                    new TestResult()
                    {
                        StepID = StepIDServerLocalTime,
                        StepDescription = "Server local time",
                        StepResult = GetServerLocalTimeAsStringSafe(DateTime.Now)
                    });

                // 1. validate SEE Mobile configuration (basic)
                configurationTestResult.AddRange(ValidateSEEMobileConfiguration());
                // The time step holds a time string or a fallback text, so in practice only a
                // failed basic configuration step stops the run here, before the License Server
                // steps that depend on SEERoot.
                if(configurationTestResult.Any(r => r.StepResult == TestHelper.Failure))
                {
                    return TestHelper.GetFailureResponse(configurationTestResult, ServiceName);
                }

                // 2. validate License Server (IP-Address and port) + connect to License Server
                configurationTestResult.AddRange(ValidateLicenseServerConfiguration());
                // The earlier results are still in the list, so a failure response reports the
                // time, the basic checks and the License Server checks together.
                if (configurationTestResult.Any(r => r.StepResult == TestHelper.Failure))
                {
                    return TestHelper.GetFailureResponse(configurationTestResult, ServiceName);
                }

                return TestHelper.GetSuccessResponse(configurationTestResult, ServiceName);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw new HttpResponseException(HttpStatusCode.InternalServerError); // NOTE: do not elaborate the message is security concern
            }
        }

        /// <summary>
        /// Formats the given time for the time step and never throws: on any formatting error it
        /// logs the exception and returns the fallback text with the exception message appended.
        /// </summary>
        private string GetServerLocalTimeAsStringSafe(DateTime now)
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(GetServerLocalTimeAsStringSafe));

            string timeAsString = "<CANNOT_GET_LOCAL_TIME>";
            try
            {
                //NOTE: will use same time format like in EMS portal dictation details
                timeAsString = now.ToString(@"yyyy\.MM\.dd HH\:mm\:ss\.fff");
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                timeAsString += ex.Message;
            }

            return timeAsString;
        }

        #region Validation methods - basic configuration

        /// <summary>
        /// step 1.1 - check if SEERoot is present in Web.config
        /// </summary>
        private TestStepResult ValidateWebConfig()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateWebConfig));

            // Only checks that the key exists, with an exact case-sensitive match against the key
            // names; a key present with an empty value still passes this step.
            bool success = ConfigurationManager.AppSettings.AllKeys.Contains(SEERoot);
            string description = success ? Resources.StepIDSEERootFoundInConfigSuccessDescription : Resources.StepIDSEERootFoundInConfigFailureDescription;

            return new TestStepResult(success, description);
        }

        /// <summary>
        /// step 1.2 - check if SEERoot folder exists
        /// </summary>
        private TestStepResult ValidateSEERootExistance()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateSEERootExistance));

            // The value is read again here, not taken from the previous step, so this step runs on
            // its own even if the key check failed.
            string seeRoot = ConfigurationManager.AppSettings[SEERoot];
            var success = ObjectFactory.GetInstance<ConfigurationHelper>().ValidateSEERoot(seeRoot);

            // On success the message has the configured path inserted into it; the failure message
            // carries no path.
            string description = success ? string.Format(Resources.StepIDSEERootExistsSuccessDescription, seeRoot) : Resources.StepIDSEERootExistsFailureDescription;

            return new TestStepResult(success, description);
        }

        /// <summary>
        /// step 1.3 - check if SEERoot has correct structure i.e. verify required folderss
        /// </summary>
        private TestStepResult ValidateSEERootStructure()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateSEERootStructure));

            try
            {
                SEERootDirHelper seeRootDirHelper = new SEERootDirHelper();
                // The validator reports problems by throwing; any exception becomes a failed step
                // with the exception message, and the step passes only if the call returns
                // normally.
                seeRootDirHelper.ValidateSEERootDirectoryElement(ConfigurationManager.AppSettings[SEERoot], SEERootDirElementEnum.Root);
            }
            catch (Exception ex)
            {
                return new TestStepResult(false, string.Format(Resources.StepIDSEERootStructureCorrectFailureDescription, ex.Message));
            }

            return new TestStepResult(true, Resources.StepIDSEERootStructureCorrectSuccessDescription);
        }

        /// <summary>
        /// steps (1.*) are doing basic configuration test:
        /// 1.1 - SEERoot found in Web.config
        /// 1.2 - SEERoot exists
        /// 1.3 - SEERoot has correct structure
        /// </summary>
        private List<TestResult> ValidateSEEMobileConfiguration()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateSEEMobileConfiguration));

            // All three steps read the configuration on their own and keep no shared state, so
            // each can run regardless of the others' results.
            var testSteps = new List<TestStep>
            {
                new TestStep(StepIDSEERootFoundInConfig, ValidateWebConfig, canRunIndependently: true),
                new TestStep(StepIDSEERootExists, ValidateSEERootExistance, canRunIndependently: true),
                new TestStep(StepIDSEERootStructureCorrect, ValidateSEERootStructure, canRunIndependently: true),
            };

            return TestHelper.ValidateConfiguration(testSteps);
        }

        #endregion


        #region Validation methods - LicenseServer

        /// <summary>
        /// step 2.1. - check if SEERoot is accessible
        /// </summary>
        private TestStepResult ValidateSEERootAccessibility()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateSEERootAccessibility));

            try
            {
                // The settings file lives under the SEERoot folder that the configuration helper
                // returns, not necessarily the appSettings value checked in step 1.
                string settingsFilePath = Path.Combine(
                    ObjectFactory.GetInstance<ConfigurationHelper>().SEERoot,
                    @"SystemConfiguration\SpeechExecEnterpriseConfigurationRoot.settings");

                DirectoryHelper helper = new DirectoryHelper();
                // The file has to be accessible with read-write sharing before the settings reader
                // is created; otherwise the step fails and the reader field stays unset.
                if (!helper.IsFileAccessible(settingsFilePath, FileShare.ReadWrite))
                {
                    string errorMessage = @"SystemConfiguration\SpeechExecEnterpriseConfigurationRoot.settings file is not accessible!";
                    Trace.LogError(errorMessage);

                    return new TestStepResult(false, string.Format(Resources.StepIDSEERootAccessibleException, errorMessage));
                }

                // The reader created here is the one the following address and port steps query,
                // which is why this step comes first in the License Server list.
                _SEERootSettingsRetriever = new ReadOnlyRepositorySettings(ObjectFactory.GetInstance<ConfigurationHelper>().SEERoot);
            }
            catch (Exception ex)
            {
                Trace.LogError("Unable to create SEERootSettingsRetriever during the LicenseServer settings validation", ex);
                return new TestStepResult(false, string.Format(Resources.StepIDSEERootAccessibleException, ex.Message));
            }

            // A passing step reports an empty description.
            return new TestStepResult(true, string.Empty);
        }

        /// <summary>
        /// step - retrieve License Server IP address
        /// </summary>
        private TestStepResult ValidateLicenseServerAddress()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateLicenseServerAddress));

            try
            {
                // If the reader was never created, this access throws a null reference exception,
                // which the catch turns into a failed step.
                _LicenseServerAddress = _SEERootSettingsRetriever.EMSLicenseServerAddress;
            }
            catch (Exception ex)
            {
                return new TestStepResult(false, string.Format(Resources.StepIDLicenseServerAddressFoundInConfigException, ex.Message));
            }

            // A null, empty or whitespace-only address counts as not configured.
            if (string.IsNullOrWhiteSpace(_LicenseServerAddress))
            {
                return new TestStepResult(false, Resources.StepIDLicenseServerAddressInConfigFailureDescription);
            }

            return new TestStepResult(true, Resources.StepIDLicenseServerAddressInConfigSuccessDescription);
        }

        /// <summary>
        /// step - retrieve License Server port
        /// </summary>
        private TestStepResult ValidateLicenseServerPort()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateLicenseServerPort));

            try
            {
                _LicenseServerPort = _SEERootSettingsRetriever.EMSLicenseServerPort;
            }
            catch (Exception ex)
            {
                // A read error is reported with its message, apart from the separate failure for a
                // port outside the valid range.
                return new TestStepResult(false, string.Format(Resources.StepIDLicenseServerPortFoundInConfigException, ex.Message));
            }

            // Valid TCP port range is 1 to IPEndPoint.MaxPort (65535); 0 or a negative value fails.
            if (_LicenseServerPort < 1 || _LicenseServerPort > IPEndPoint.MaxPort)
            {
                return new TestStepResult(false, Resources.StepIDLicenseServerPortInConfigFailureDescription);
            }

            return new TestStepResult(true, Resources.StepIDLicenseServerPortInConfigSuccessDescription);
        }

        /// <summary>
        /// step - connect to License Server
        /// </summary>
        private TestStepResult ValidateLicenseServerConnection()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateLicenseServerConnection));

            try
            {
                // Uses the address and port stored by the two previous steps; the returned license
                // info is thrown away, since only a successful round trip matters here.
                MobileServiceLicenseClient client = new MobileServiceLicenseClient(_LicenseServerAddress, _LicenseServerPort, new TaskTimeoutProvider());
                client.GetEMSLicenseInfo();
            }
            catch (Exception ex)
            {
                // Any exception, whether from building the client or from the request, becomes a
                // failed step carrying the exception message.
                return new TestStepResult(false, string.Format(Resources.StepIDLicenseServerCanConnectException, ex.Message));
            }

            return new TestStepResult(true, Resources.StepIDLicenseServerCanConnectSuccessDescription);
        }

        /// <summary>
        /// step 2.5. - check if Temp folder paths are OK whether they exist or not
        /// </summary>
        private TestStepResult ValidateTempRootFolderPath()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateTempRootFolderPath));

            ConfigurationHelper configurationHelper = ObjectFactory.GetInstance<ConfigurationHelper>();
            string validationResultsSerialized = "";

            // Checks every value of TempRootFolderType and appends one entry per type to a single
            // string, each followed by "; ", so the text ends with a trailing separator.
            foreach (TempRootFolderType tempRootFolderType in Enum.GetValues(typeof(TempRootFolderType)))
            {
                // Request TempRootFolderValidationResult
                var validationResult = configurationHelper.ValidateSpecificTempRootFolderPath(tempRootFolderType);
                // Only the Custom type can be skipped: with no path set, its entry reads like
                // "Custom: Skipped; ".
                if (tempRootFolderType.Equals(TempRootFolderType.Custom) && string.IsNullOrWhiteSpace(validationResult.TempRootFolderPath))
                {
                    // Custom folder path is skipped when it has never been set
                    validationResultsSerialized += $"{tempRootFolderType}: {ValidationStepResult.Skipped}";
                }
                else
                {
                    // The chosen message gets the checked path inserted, whether the check passed
                    // or failed.
                    validationResultsSerialized += $"{tempRootFolderType}: {string.Format(validationResult.Successful ? Resources.StepIDTempRootFolderAccessibleSuccessDescription : Resources.StepIDTempRootFolderAccessibleFailureDescription, validationResult.TempRootFolderPath)}";
                }
                validationResultsSerialized += "; ";
            }

            // The step always passes; an inaccessible temp folder shows only in the description
            // text, so it never turns Get into a failure response.
            return new TestStepResult(true, validationResultsSerialized);
        }

        /// <summary>
        /// steps (2.*) - are doing License Server settings validation
        /// 2.1 - check if SEERoot is accessible
        /// 2.2 - check if License Server IP address is configured
        /// 2.3 - check if License Server port is configured (and port is in the valid range)
        /// 2.4 - check if it's possible to connenct to License Server with given address and port - Client will be created with GetEMSLicenseInfo method request
        /// 2.5 - check if Temp folder path is OK whether exists or not
        /// </summary>
        private List<TestResult> ValidateLicenseServerConfiguration()
        {
            Trace.LogEnter(nameof(TestControllerImpl), nameof(ValidateLicenseServerConfiguration));

            // Order matters: the accessibility step creates the reader, the address and port steps
            // fill the fields, and the connection step then uses them. It is the only step here
            // marked as unable to run independently.
            var testSteps = new List<TestStep>
            {
                new TestStep(StepIDSEERootAccessible, ValidateSEERootAccessibility, canRunIndependently: false),
                new TestStep(StepIDLicenseServerAddressFoundInConfig, ValidateLicenseServerAddress, canRunIndependently: true),
                new TestStep(StepIDLicenseServerPortFoundInConfig, ValidateLicenseServerPort, canRunIndependently: true),
                new TestStep(StepIDLicenseServerCanConnect, ValidateLicenseServerConnection, canRunIndependently: true),
                new TestStep(StepIDTempRootFolderAccessible, ValidateTempRootFolderPath, canRunIndependently: true)
            };

            return TestHelper.ValidateConfiguration(testSteps);
        }

        #endregion
    }
}
