/*
 * Request executor that runs its work on the exclusive task scheduler. All execution and error
 * handling come from the RequestExecutor base.
 */
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Logging;

namespace Dratavo.Plugin.Request
{
    internal class ExclusiveRequestExecutor : RequestExecutor, IExclusiveRequestExecutor
    {        
        #region Plugin Response Handling

        /// <inheritdoc />
        public ExclusiveRequestExecutor(ILogger logger, ISentryService sentryService, IExclusiveTaskScheduler taskRunner) : base(logger, sentryService, taskRunner)
        {

        }

        #endregion
    }
}
