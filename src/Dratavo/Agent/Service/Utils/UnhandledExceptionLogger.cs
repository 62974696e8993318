/*
 * Attaches logging handlers to the process-wide unhandled exception and unobserved task exception
 * events. Start and Stop must be paired, since each Start adds one more subscription.
 */
using System;
using System.Threading.Tasks;
using Dratavo.Logging;

namespace Dratavo.Agent.Service.Utils {
    class UnhandledExceptionLogger {
        public void Start() {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        public void Stop() {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // ExceptionObject need not be an Exception; the as cast then passes null, and the raw
            // event args are logged alongside it.
            Logger.Error(e?.ExceptionObject as Exception, "Global Unhandled Exception", e);
        }

        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            Logger.Error(e?.Exception, "Global Unhandled Exception", e);
        }
    }
}
