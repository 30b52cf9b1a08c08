/*
 * Outcome of a validation step; Skipped is the single declared value.
 */
namespace EMS.Impl.Data
{
    public enum ValidationStepResult
    {
        Skipped,
    }
}
