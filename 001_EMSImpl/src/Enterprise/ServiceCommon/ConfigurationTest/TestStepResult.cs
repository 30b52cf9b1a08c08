/*
 * A test step's outcome: whether it succeeded, and a description for the report.
 */
namespace Enterprise.ServiceCommon.ConfigurationTest
{
    public class TestStepResult
    {
        public TestStepResult(bool success, string description)
        {
            Success = success;
            Description = description;
        }

        public bool Success { get; }
        public string Description { get; }
    }
}
