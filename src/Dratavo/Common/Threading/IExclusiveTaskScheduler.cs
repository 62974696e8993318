namespace Dratavo.Common.Threading
{
    /// <summary>
    /// A task runner that runs one task at a time (see ExclusiveTaskScheduler).
    /// </summary>
    public interface IExclusiveTaskScheduler : ITaskRunner
    {
    }

    /// <summary>
    /// A task runner that runs tasks side by side up to a limit (see ConcurrentTaskScheduler).
    /// </summary>
    public interface IConcurrentTaskScheduler : ITaskRunner
    {
    }
}
