using System.Threading.Tasks;

namespace Dratavo.Common.Threading
{
    /// <summary>
    /// Alias for representing a Exclusive task scheduler to our IoC container.
    ///
    /// Exclusive task schedulers guarantee that processing will be done exclusively in this context, one task at a time.
    ///
    /// A common pattern for using a ExclusiveTaskSchedule is through the factory method:
    ///
    /// IExlusiveTaskScheduler RunningApplicationService.TaskScheduler
    /// {
    ///     get
    ///     {
    ///         return _taskSchedulerFactory();
    ///     }
    /// }
    /// </summary>
    public class ExclusiveTaskScheduler : TaskRunner, IExclusiveTaskScheduler
    {
        /// <summary>
        /// Registration for our exclusive task scheduler factory.
        /// </summary>
        public delegate ExclusiveTaskScheduler Factory();

        /// <summary>
        /// Exclusivity holds per instance only: each instance gets its own scheduler pair, so tasks
        /// on two instances can run at the same time.
        /// </summary>
        public ExclusiveTaskScheduler() : base(new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler)
        {
        }
    }
}
