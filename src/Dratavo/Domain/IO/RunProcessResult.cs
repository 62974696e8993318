namespace Dratavo.Domain.IO
{
    using System.Diagnostics;

    /// <summary>
    /// Returned from <see cref="IOService"/> when a process is started as a result
    /// of a <see cref="RunProcessOperation"/>.
    /// </summary>
    public class RunProcessResult
    {
        /// <summary>
        /// Gets the process that was started.
        /// </summary>
        public Process Process { get; }

        /// <summary>
        /// Gets the unique id of the started process.
        /// </summary>
        public int ProcessId { get; }

        /// <summary>
        /// Gets the stdout read from the process if <see cref="RunProcessCommand.ReadStdout"/> is true.
        /// Only possible if not using shell execute.
        /// </summary>
        public string Stdout { get; }

        /// <summary>
        /// Gets the stderr read from the process if <see cref="RunProcessCommand.ReadStderr"/> is true.
        /// Only possible if not using shell execute.
        /// </summary>
        public string Stderr { get; }

        /// <summary>
        /// Gets the exit code of the process if <see cref="RunProcessCommand.WaitForExit"/> is true.
        /// </summary>
        public int? ExitCode { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunProcessResult"/> class.
        /// </summary>
        public RunProcessResult(Process process, int processId, string stdout, string stderr, int? exitCode)
        {
            this.Process = process;
            // Taken as its own argument rather than read from process here.
            this.ProcessId = processId;
            this.Stdout = stdout;
            this.Stderr = stderr;
            // A null exitCode means no exit code was captured. Stdout and Stderr may likewise be
            // null when they were not read, so callers should check before use.
            this.ExitCode = exitCode;
        }
    }
}
