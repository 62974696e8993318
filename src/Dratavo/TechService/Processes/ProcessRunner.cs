/*
 * Starts an external program from a RunProcessCommand and, when asked, waits for it and collects
 * its output, error text and exit code. The command's flags map directly onto ProcessStartInfo.
 * Output, error text and exit code stay null unless the wait is requested and the process stops in
 * time.
 */
namespace Dratavo.TechService.Processes;

using Dratavo.Common.Extensions;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Dratavo.Common.Win;
using Dratavo.Common.Win.ProcessService;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Newtonsoft.Json;

public class ProcessRunner : IProcessRunner
{
    public RunProcessResult Run(RunProcessCommand runProcessCommand)
    {
        // Arguments for which HasWhitespace is true go through WrapInQuotes, others pass
        // unchanged, and all are joined by single spaces into one command line.
        var args = string.Join(" ", runProcessCommand.Args.Select(s => s.HasWhitespace() ? s.WrapInQuotes() : s));

        var startInfo = new ProcessStartInfo
        {
            FileName = runProcessCommand.FilePath,
            Arguments =  args,
            UseShellExecute = runProcessCommand.UseShellExecute,
            RedirectStandardOutput = runProcessCommand.ReadStdout,
            RedirectStandardError = runProcessCommand.ReadStderr,
            CreateNoWindow = runProcessCommand.CreateNoWindow,
            Verb = runProcessCommand.RunAsAdmin ? "runas" : string.Empty,
            WorkingDirectory = runProcessCommand.WorkingDirectory
        };

        if(runProcessCommand.MonitorProcess)
        {
            //we need this set to false to avoid handling utf-8 with BOM
            if (runProcessCommand.ReadStdout)
            {
                startInfo.StandardOutputEncoding = new UTF8Encoding(false);
            }

            if (runProcessCommand.ReadStderr)
            {
                startInfo.StandardErrorEncoding = new UTF8Encoding(false);
            }
        }

        if (runProcessCommand.EnvironmentVariables != null)
        {
            foreach (var kvp in runProcessCommand.EnvironmentVariables)
            {
                // Environment starts from the current process's variables, so these entries add or
                // override values rather than replace the whole set.
                startInfo.Environment[kvp.Key] = kvp.Value;
            }
        }
        var process = Process.Start(startInfo);

        string? stdout = null;
        string? stderr = null;
        int? exitCode = null;
        
        if (runProcessCommand.WaitForExit)
        {
            // Reading starts before the wait so that a child writing a lot of output does not
            // block on a full pipe.
            var stdoutTask = runProcessCommand.ReadStdout ? process.StandardOutput.ReadToEndAsync() : null;
            var stderrTask = runProcessCommand.ReadStderr ? process.StandardError.ReadToEndAsync() : null;

            // A null Timeout becomes -1, an unlimited wait; on a timeout WaitForExit returns false
            // and the process keeps running.
            var exited = process.WaitForExit(runProcessCommand.Timeout ?? -1);

            if (runProcessCommand.ReadStdout)
            {
                // The streams are drained while waiting; the output is taken only once the
                // process has stopped.
                stdout = exited ? stdoutTask!.Result : null;
            }

            if (runProcessCommand.ReadStderr)
            {
                stderr = exited ? stderrTask!.Result : null;
            }

            // The exit code is only available when the process has stopped.
            exitCode = exited ? process.ExitCode : (int?)null;
        }

        // The Process object is returned too, so callers can still observe or stop a process that
        // was not waited for or that timed out.
        return new RunProcessResult(process, process.Id, stdout, stderr, exitCode);
    }
}
