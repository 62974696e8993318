using System.Threading.Tasks;

namespace Dratavo.Common.Threading
{
    /// <summary>
    /// Alias for representing a concurrent task scheduler to our IoC container.
    ///
    /// Concurent task schedulers are task schedulers that support scheduling through our TaskRunner interface supporting parallelism without conflict.
    ///
    /// A common pattern for using a ConcurrentTaskSchedule is through the factory method:
    ///
    /// IConcurrentTaskScheduler RunningApplicationService.TaskScheduler
    /// {
    ///     get
    ///     {
    ///         return _taskSchedulerFactory(RunningApplicationService.kMaxConcurrentLevel);
    ///     }
    /// }
    /// </summary>
    public class ConcurrentTaskScheduler : TaskRunner, IConcurrentTaskScheduler
    {
        /// <summary>
        /// Registration for our concurrent task scheduler factory, supports passing a intended max concurrency level to the constructor of ConcurrentTaskScheduler.
        /// </summary>
        /// <param name="maxConcurrencyLevel">Max concurrency level.</param>
        public delegate ConcurrentTaskScheduler Factory(int maxConcurrencyLevel);

        /// <summary>
        /// Each instance builds its own scheduler pair, so the limit, 10 by default, applies per
        /// instance. Two instances can together run twice as many tasks. Work runs on the default
        /// thread-pool scheduler.
        /// </summary>
        public ConcurrentTaskScheduler(int maxConcurrencyLevel = 10) : base(new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, maxConcurrencyLevel).ConcurrentScheduler)
        {
        }
    }
}
