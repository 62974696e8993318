namespace Dratavo.Radium.Core.DependencyManagement
{
    /// <summary>
    /// Normal progress is Waiting, Ready, Executing, Complete; Failed can be reached without
    /// executing.
    /// </summary>
    public enum DependencyState
    {
        /// <summary>
        /// The dependency is waiting on additional dependencies to complete before execution can begin.
        /// </summary>
        Waiting,
        /// <summary>
        /// The dependency can be executed. It is not yet running.
        /// </summary>
        Ready,
        /// <summary>
        /// The dependency is currently running its main execution function.
        /// </summary>
        Executing,
        /// <summary>
        /// The task has completed execution and is no longer running.
        /// It may no longer be ready to run if its status is the result of a prerequisite failure.
        /// </summary>
        Complete,
        /// <summary>
        /// The dependency has failed (or been marked as failed) and attempting to execute will throw an exception.
        /// </summary>
        Failed
    }
}
