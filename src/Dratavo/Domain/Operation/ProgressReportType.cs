/*
 * Implicit values 0 to 3 choose how an operation reports progress.
 */
namespace Dratavo.Domain.Operation
{
    public enum ProgressReportType
    {
        Always,
        None,
        NoNumericProgress,
        NumericOnly
    }
}
