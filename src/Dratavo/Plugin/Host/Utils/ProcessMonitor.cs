using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Host.Utils
{
    class ProcessMonitor
    {
        public interface Delegate
        {
            void OnProcessExit();
        }

        /// <summary>
        /// Runs the wait on a long running task so the blocking wait does not hold a pool thread;
        /// the token only stops the task if cancelled before it starts.
        /// </summary>
        public static void StartMonitorTask(int parentProcessId, Delegate _delegate, CancellationToken cancellationToken)
        {
            Task.Factory.StartNew(
            () =>
            {
                AwaitParentProcessExit(parentProcessId, _delegate);
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private static void AwaitParentProcessExit(int parentProcessId, Delegate _delegate)
        {
            try
            {
                var parentProcess = Process.GetProcessById(parentProcessId);
                // WaitForExit returns at once under Mono for a process that is not the agent's child.
                while (!parentProcess.HasExited)
                {
                    Thread.Sleep(1000);
                }
            }
            catch
            {
                // Something wrong happened - most likely the process doesn't exist anymore
            }

            // Called both on normal exit and when the process cannot be found or waited on, so a
            // missing parent also ends the agent.
            _delegate?.OnProcessExit();
        }
    }
}
