/*
 * Tracks a started process. Each stdout and stderr line is published as a ProcessOutputEvent on
 * the event bus and copied with a prefix to an optional log file. On exit the class publishes
 * ProcessExitedEvent, writes an exit line, detaches and calls onExited with the process id.
 * RegisterEvents begins asynchronous reads, so it needs a started process with redirected output.
 * UnregisterEvents detaches the handlers and closes the log. The _eventsRegistered flag turns
 * repeat calls to either method into no-ops, so both the exit path and the repository can
 * unregister.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.IO;
using Dratavo.Domain.IO;
using Dratavo.Logging;

namespace Dratavo.TechService.IO
{
    public class RunningProcess : IRunningProcess
    {
        private const string kLogPrefixStdout = "[STDOUT] ";
        private const string kLogPrefixStderr = "[STDERR] ";
        private readonly Process _process;
        private readonly string _outputLogsFilePath;
        private readonly IEventBusService _eventBusService;
        private StreamWriter _logStream;
        private bool _eventsRegistered;
        private readonly System.Action<int> _onExited;

        public int Id => _process.Id;

        public RunningProcess(Process process, string outputLogsFilePath, IEventBusService eventBusService, System.Action<int> onExited)
        {
            _process = process;
            _outputLogsFilePath = outputLogsFilePath;
            _eventBusService = eventBusService;
            _onExited = onExited;
        }

        public void RegisterEvents()
        {
            if (_eventsRegistered)
            {
                return;
            }

            // Set before the log file is opened, so a failed open still leaves the handlers
            // attached, only without file logging.
            _eventsRegistered = true;

            if (!string.IsNullOrEmpty(_outputLogsFilePath))
            {
                try
                {
                    string directory = Path.GetDirectoryName(_outputLogsFilePath);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // append: false truncates any earlier log at the same path.
                    _logStream = new StreamWriter(_outputLogsFilePath, append: false, Encoding.UTF8);
                }
                catch (System.Exception ex)
                {
                    // _logStream stays null, so WriteLogLine skips file writes while events are
                    // still published.
                    Logger.Error("Failed to open log file (bad path or permission): " + _outputLogsFilePath, ex);
                }
            }

            _process.OutputDataReceived += OnOutputReceived;
            _process.ErrorDataReceived += OnErrorReceived;
            // Starts asynchronous line reading, which raises OutputDataReceived and
            // ErrorDataReceived for each line.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            _process.Exited += OnProcessExited;
            // Exited is raised only when EnableRaisingEvents is true.
            _process.EnableRaisingEvents = true;
        }

        public void UnregisterEvents()
        {
            if (!_eventsRegistered)
            {
                return;
            }

            _eventsRegistered = false;

            _process.OutputDataReceived -= OnOutputReceived;
            _process.ErrorDataReceived -= OnErrorReceived;
            _process.Exited -= OnProcessExited;

            if (_logStream != null)
            {
                try
                {
                    // Disposing the writer flushes buffered lines to the file before closing it.
                    _logStream.Dispose();
                }
                catch (System.Exception ex)
                {
                    Logger.Error($"Failed to dispose Running process Id:{Id}", ex);
                }

                _logStream = null;
            }
        }

        private void OnOutputReceived(object sender, DataReceivedEventArgs e)
        {
            if (!(sender is Process))
            {
                return;
            }

            // Null Data marks the end of the redirected stream.
            if (e?.Data == null)
            {
                return;
            }

            // The reader strips line endings, so a newline is added back before publishing.
            _eventBusService.Publish(new ProcessOutputEvent(Id, e.Data + "\n", false));
            WriteLogLine(kLogPrefixStdout, e.Data);
        }

        private void OnErrorReceived(object sender, DataReceivedEventArgs e)
        {
            if (!(sender is Process))
            {
                return;
            }

            if (e?.Data == null)
            {
                return;
            }

            _eventBusService.Publish(new ProcessOutputEvent(Id, e.Data + "\n", true));
            WriteLogLine(kLogPrefixStderr, e.Data);
        }

        private void OnProcessExited(object sender, System.EventArgs e)
        {
            if (!(sender is Process))
            {
                return;
            }

            // Waits until the async stdout/stderr readers have delivered their last lines.
            _process.WaitForExit();
            _eventBusService.Publish(new ProcessExitedEvent(Id, _process.ExitCode, false));
            WriteLogLine(null, $"[EXIT] code={_process.ExitCode}, terminatedByApp=false");
            // Unregistering closes the log, so the exit line must be written before this call.
            UnregisterEvents();
            _onExited.Invoke(Id);
        }

        private void WriteLogLine(string prefix, string line)
        {
            if (_logStream == null || !_logStream.BaseStream.CanWrite)
            {
                return;
            }

            try
            {
                // Example: prefix "[STDOUT] " and line "ok" give "[STDOUT] ok\n". A null prefix
                // writes the line unchanged, with no newline added.
                string content = string.IsNullOrEmpty(prefix) ? line : line.EndsWith("\n") ? prefix + line : prefix + line + "\n";
                _logStream.Write(content);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Failed to write logs line to $" + _outputLogsFilePath, ex);
            }
        }
    }
}
