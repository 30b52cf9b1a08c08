namespace Enterprise.ServiceCommon.ConfigurationTest
{
    /// <summary>
    /// A step's outcome as the response reports it; StepResult is "OK" or "FAIL" for a test step.
    /// </summary>
    public class TestResult
    {
        public string StepID { get; set; }
        public string StepDescription { get; set; }
        public string StepResult { get; set; }
    }
}
