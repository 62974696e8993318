using Dratavo.Logging;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;

namespace Dratavo.Plugin.Request
{
    /// <summary>
    /// A request executer that allows for concurrent tasks
    /// </summary>
    // ReSharper disable once UnusedMethodReturnValue.Global
    internal class ConcurrentRequestExecutor : RequestExecutor, IConcurrentRequestExecutor
    {
        #region Plugin Response Handling

        /// <inheritdoc />
        public ConcurrentRequestExecutor(ILogger logger, ISentryService sentryService, IConcurrentTaskScheduler taskRunner) : base(logger, sentryService, taskRunner)
        {
            
        }
        #endregion
    }
}
