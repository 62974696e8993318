namespace Dratavo.Radium.Core.DependencyManagement
{
    public enum DependencyTaskResult
    {
        /// <summary>
        /// The task successfully ran and completed.
        /// </summary>
        Complete,
        /// <summary>
        /// There was an error that was handled intentionally while the task was running.
        /// Dependents will begin running as if the task had completed.
        /// </summary>
        Errored,
        /// <summary>
        /// The task could not run due to a prerequisite failure
        /// </summary>
        Failed
    }
}
