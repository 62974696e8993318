/*
 * Logs process-wide unhandled exceptions and unobserved task exceptions. Start subscribes both
 * handlers to the static AppDomain and TaskScheduler events, and Stop removes the same handlers.
 */
namespace Dratavo.Plugin.Service.Utils
{
    using System;
    using System.Threading.Tasks;
    using Dratavo.Logging;

    internal class UnhandledExceptionLogger
    {
        /// <summary>
        /// Each call adds another subscription, so calling Start twice logs every exception twice;
        /// pair each Start with one Stop.
        /// </summary>
        public void Start()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException      += TaskScheduler_UnobservedTaskException;
        }

        public void Stop()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException      -= TaskScheduler_UnobservedTaskException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
            => Logger.Error(e?.ExceptionObject as Exception, "Global Unhandled Exception", e);

        /// <summary>
        /// The handler does not call SetObserved, so the exception stays unobserved after it is
        /// logged.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
            => Logger.Error(e?.Exception, "Global Unhandled Exception", e);
    }
}
