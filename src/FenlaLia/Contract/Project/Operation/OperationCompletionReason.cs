namespace FenlaLia.Contract.Project.Operation
{
    /// <summary>
    /// Describes why a project operation completed
    /// </summary>
    public enum OperationCompletionReason
    {
        /// <summary>
        /// Operation completed successfully
        /// </summary>
        Successful = 1,

        /// <summary>
        /// Operation error'd
        /// </summary>
        Error = 2,

        /// <summary>
        /// The client shut down
        /// </summary>
        AppShutdown = 98,

        /// <summary>
        /// The task was cancelled by the user
        /// </summary>
        Cancelled = 99
    }
}
