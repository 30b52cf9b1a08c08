using System;

namespace Enterprise.ServiceCommon.ConfigurationTest
{
    /// <summary>
    /// One step of a configuration test. A failed step that cannot run independently stops the
    /// steps after it.
    /// </summary>
    public class TestStep
    {
        public TestStep(string id, Func<TestStepResult> step, bool canRunIndependently)
        {
            ID = id;
            Step = step;
            CanRunIndependently = canRunIndependently;
        }

        public string ID { get; }
        public Func<TestStepResult> Step { get; }
        public bool CanRunIndependently { get; }
    }
}
