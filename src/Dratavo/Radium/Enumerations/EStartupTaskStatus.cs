namespace Dratavo.Radium.Enumerations
{
    /// <summary>
    /// EStartupTaskStatus represents all available states for a StartupTask.
    /// </summary>
    public enum EStartupTaskStatus
    {
        /// <summary>
        /// CurrentStatus is currently before the attempts to process the task.
        /// </summary>
        Waiting,

        /// <summary>
        /// CurrentStatus is currently in process of a task.
        /// </summary>
        Processing,

        /// <summary>
        /// StartupTask was successfully completed.
        /// </summary>
        Successful,

        /// <summary>
        /// StartupTask failed to complete without error or shutdown.
        /// </summary>
        Failed,

        /// <summary>
        /// StartupTask is currently in the process of being ignored.
        /// </summary>
        Skipping
    }
}
