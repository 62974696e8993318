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
        // Arguments containing whitespace are quoted so each one stays a single argument.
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
                // UTF-8 without a byte order mark is used only when the process is monitored and
                // the stream is redirected.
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
                startInfo.Environment[kvp.Key] = kvp.Value;
            }
        }
        var process = Process.Start(startInfo);

        string? stdout = null;
        string? stderr = null;
        int? exitCode = null;
        
        if (runProcessCommand.WaitForExit)
        {
            // A null Timeout waits with no limit.
            process.WaitForExit(runProcessCommand.Timeout ?? -1);

            if (runProcessCommand.ReadStdout)
            {
                // The output is read only after the wait, so the streams are drained once the
                // process has stopped or the timeout has passed.
                stdout = process.StandardOutput.ReadToEnd();
            }

            if (runProcessCommand.ReadStderr)
            {
                stderr = process.StandardError.ReadToEnd();
            }

            // Reading ExitCode after a timeout throws if the process is still running.
            exitCode = process.ExitCode;
        }

        var runResult = new RunProcessResult(process, process.Id, stdout, stderr, exitCode);

        return runResult;
    }
}
