/*
 * Watches a process by id on a long-running task and calls the delegate's OnProcessExit once that
 * process has ended.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Agent.Service.Utils {
    class ProcessMonitor {
        public interface Delegate {
            void OnProcessExit();
        }

        public static void StartMonitorTask(int parentProcessId, Delegate _delegate, CancellationToken cancellationToken) {
            Task.Factory.StartNew(() => {
                AwaitParentProcessExit(parentProcessId, _delegate);
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        static void AwaitParentProcessExit(int parentProcessId, Delegate _delegate) {
            try {
                // If the process cannot be found, for example because it already exited, the
                // exception is swallowed and OnProcessExit runs straight away.
                Process.GetProcessById(parentProcessId).WaitForExit();
            }
            catch {
            }
            if (_delegate != null) {
                _delegate.OnProcessExit();
            }
        }
    }
}
