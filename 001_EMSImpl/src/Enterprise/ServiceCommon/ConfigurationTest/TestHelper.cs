/*
 * Runs configuration test steps and turns their results into a JSON HTTP response that carries the
 * service name and OK or FAIL for each step.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Enterprise.ServiceCommon.ConfigurationTest
{
    public static class TestHelper
    {
        public const string Success = "OK";
        public const string Failure = "FAIL";

        /// <summary>
        /// Runs the steps in order; a failed step that cannot run independently stops the rest.
        /// </summary>
        public static List<TestResult> ValidateConfiguration(List<TestStep> testSteps)
        {
            var results = new List<TestResult>();
            foreach (var testStep in testSteps)
            {
                // An exception from a step is not caught here and ends the whole run.
                var stepResult = testStep.Step();
                results.Add(new TestResult { StepID = testStep.ID, StepDescription = stepResult.Description, StepResult = stepResult.Success ? Success : Failure });
                // The failing step is recorded before stopping. With A failing but independent, B
                // failing and dependent, then C, the results are A FAIL and B FAIL, and C never
                // runs.
                if (!stepResult.Success && !testStep.CanRunIndependently)
                {
                    break;
                }
            }
            return results;
        }

        public static HttpResponseMessage GetSuccessResponse(List<TestResult> results, string serviceName) => CreateResponse(HttpStatusCode.OK, results, serviceName);

        public static HttpResponseMessage GetFailureResponse(List<TestResult> results, string serviceName) => CreateResponse(HttpStatusCode.InternalServerError, results, serviceName);

        private static HttpResponseMessage CreateResponse(HttpStatusCode statusCode, List<TestResult> results, string serviceName)
        {
            // Indented JSON of the form { ServiceName, Results }, sent as UTF-8 application/json.
            var json = JsonConvert.SerializeObject(new { ServiceName = serviceName, Results = results }, Formatting.Indented);
            return new HttpResponseMessage(statusCode) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }
    }
}
