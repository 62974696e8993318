using System.Collections.Generic;

namespace Dratavo.Domain.IO
{
    /// <summary>
    /// Describes a request to run a process. Either use this instead of process or
    /// string arguments. Provides all possible data required to start a process.
    /// </summary>
    public class RunProcessCommand
    {
        /// <summary>
        /// Gets the path to the file to execute.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Gets a list of arguments to decompile into a string - or these can
        /// be arguments unto themselves - without spaces.
        /// </summary>
        public string[] Args { get; }

        /// <summary>
        /// Gets the working directory in which to run the process.
        /// </summary>
        public string WorkingDirectory { get; }

        /// <summary>
        /// Gets whether or not to use spawn a window for the process.
        /// </summary>
        public bool CreateNoWindow { get; }

        /// <summary>
        /// Gets whether or not to use shell execute. If false, redirect is possible.
        /// </summary>
        public bool UseShellExecute { get; }

        /// <summary>
        /// Gets whether or not a wait for exit is required.
        /// </summary>
        public bool WaitForExit { get; }

        /// <summary>
        /// Gets the milliseconds to wait before killing the process in wait for exit
        /// mode. If this isn't nullable, NO TIMEOUT IS PROVIDED.
        /// </summary>
        public int? Timeout { get; }

        /// <summary>
        /// Gets whether or not stdout should be read. This is only allowed if
        /// not using shell execute.
        /// </summary>
        public bool ReadStdout { get; }

        /// <summary>
        /// Gets whether or not stderr should be read. This is only allowed if
        /// not using shell execute.
        /// </summary>
        public bool ReadStderr { get; }

        /// <summary>
        /// Gets a value indicating whether to monitor the process for other arbitrary information that can be sent by the process.
        /// </summary>
        public bool MonitorProcess { get; }

        /// <summary>
        /// Gets a value indicating whether the process should be launched as an
        /// elevated process ("runas"). Requires <see cref="UseShellExecute"/> to be
        /// true; verb is ignored otherwise.
        /// </summary>
        public bool RunAsAdmin { get; }

        /// <summary>
        /// Gets environment variables to set on the child process via
        /// ProcessStartInfo.Environment. Null/empty leaves the inherited env
        /// untouched. Requires <see cref="UseShellExecute"/> to be false;
        /// <see cref="RunProcessCommand"/> throws otherwise (Microsoft: &quot;Environment is
        /// not available if the ProcessStartInfo.UseShellExecute property is true.&quot;).
        /// </summary>
        public IReadOnlyDictionary<string, string> EnvironmentVariables { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunProcessCommand"/> class.
        /// </summary>
        /// <param name="filePath">The path to the file to run.</param>
        /// <param name="args">The arguments of the process, without spaces.</param>
        /// <param name="workingDirectory">The working directory in which to run the process.</param>
        /// <param name="createNoWindow">Whether or not to use spawn a window for the process.</param>
        /// <param name="useShellExecute">Whether or not to use shell execute. If false then this allows for redirects.</param>
        /// <param name="waitForExit">Whether or not a wait for exit is required.</param>
        /// <param name="timeout">The timeout in milliseconds before the wait for exit gives up. If this isn't provided NO TIMEOUT is used.</param>
        /// <param name="readStdout">Whether or not to read stdout (only possible if not used shell execute). Do not use with wait for exit.</param>
        /// <param name="readStderr">Whether or not to read stderr (only possible if not used shell execute. Do not use with wait for exit.</param>
        /// <param name="monitorProcess">Whether or not to monitor the process for other arbitrary information the process can send.</param>
        /// <param name="runAsAdmin">Whether or not the process should be launched via the "runas" ShellExecute verb (requires useShellExecute = true).</param>
        /// <param name="environmentVariables">Optional env vars passed via ProcessStartInfo.Environment (requires useShellExecute = false).</param>
        public RunProcessCommand(
            string filePath,
            string[] args,
            string workingDirectory = "",
            bool createNoWindow = true,
            bool useShellExecute = false,
            bool waitForExit = false,
            int? timeout = null,
            bool readStdout = false,
            bool readStderr = false,
            bool monitorProcess = false,
            bool runAsAdmin = false,
            IReadOnlyDictionary<string, string> environmentVariables = null)
        {
            // Checked at construction, so an invalid pairing fails here instead of the "runas"
            // verb being ignored when the process starts without shell execute.
            if (runAsAdmin && !useShellExecute)
            {
                throw new System.ArgumentException(
                    "runAsAdmin requires useShellExecute=true; the \"runas\" verb is ignored otherwise.",
                    nameof(runAsAdmin));
            }

            // The property pattern is false for null, so both null and empty dictionaries pass
            // with shell execute. Only a non-empty set conflicts, because
            // ProcessStartInfo.Environment cannot be used when UseShellExecute is true.
            if (environmentVariables is { Count: > 0 } && useShellExecute)
            {
                throw new System.ArgumentException(
                    "environmentVariables requires useShellExecute=false; ProcessStartInfo.Environment is unavailable otherwise.",
                    nameof(environmentVariables));
            }

            // Both checks above run before any property is assigned. Other pairings, such as
            // ReadStdout with shell execute or a timeout without waitForExit, are not checked
            // here.
            this.FilePath = filePath;
            // The array is kept by reference and is not joined into a single string here.
            this.Args = args;
            // Defaults to an empty string, not null.
            this.WorkingDirectory = workingDirectory;
            this.CreateNoWindow = createNoWindow;
            this.UseShellExecute = useShellExecute;
            // Milliseconds; null means no timeout is applied.
            this.Timeout = timeout;
            this.WaitForExit = waitForExit;
            this.ReadStdout = readStdout;
            this.ReadStderr = readStderr;
            this.MonitorProcess = monitorProcess;
            this.RunAsAdmin = runAsAdmin;
            // Kept as passed. Null and empty both leave the inherited environment untouched.
            this.EnvironmentVariables = environmentVariables;
        }
    }
}
