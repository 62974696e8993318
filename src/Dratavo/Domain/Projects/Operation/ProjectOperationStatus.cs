namespace Dratavo.Domain.Projects.Operation
{
    /// <summary>
    /// Status of a project operation
    /// </summary>
    public enum ProjectOperationStatus
    {
        /// <summary>
        /// Operation is pending execution
        /// </summary>
        Pending = 1,

        /// <summary>
        /// Operation is currently in progress
        /// </summary>
        InProgress = 2,

        /// <summary>
        /// Operation completed successfully
        /// </summary>
        Completed = 3,

        /// <summary>
        /// Operation failed with an error
        /// </summary>
        Failed = 4,

        /// <summary>
        /// Operation was cancelled by the user
        /// </summary>
        Cancelled = 5
    }
}
