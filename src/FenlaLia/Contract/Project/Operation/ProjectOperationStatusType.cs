/*
 * Operation lifecycle states numbered 1 to 5; zero names no member.
 */
namespace FenlaLia.Contract.Project.Operation
{
    public enum ProjectOperationStatusType
    {
        Pending = 1,

        InProgress,

        Completed,

        Failed,

        Cancelled
    }
}
