namespace Dratavo.TechService.Processes;

using System;
using System.Diagnostics;
using System.Linq;
using global::FenlaLia.Contract.IO;
using Dratavo.Common.Extensions;
using Dratavo.Common.Win.ProcessService;
using Dratavo.Domain.Platform;
using Process = System.Diagnostics.Process;


public class ProcessChecker : IProcessChecker
{
    private readonly IProcessService _processService;
    private readonly IPlatformResolver _platformResolver;

    public ProcessChecker(IProcessService processService, IPlatformResolver platformResolver)
    {
        _processService = processService;
        _platformResolver = platformResolver;
    }

    /// <summary>
    /// Checks to see if the given process exists.
    /// </summary>
    /// <param name="processId">The process id.</param>
    /// <returns>Whether the process exists.</returns>
    public bool ProcessExists(int processId)
    {
        // Any failure, such as an id with no running process, is reported as the process not
        // existing.
        try
        {
            var process = Process.GetProcessById(processId);
            
            return process != null && !process.HasExited;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null when the process cannot be found or any of its details cannot be read.
    /// </summary>
    public ProcessInfo? GetProcessInfo(int processId)
    {
        try
        {
            var process = Process.GetProcessById(processId);

            var id = process.Id;
            var name = process.ProcessName;
            //Process.MainModule can throw exception for 64bit OS
            //See here: https://stackoverflow.com/questions/35336231/process-mainmodule-fileversioninfo-permissions
            var filePath = process.MainModule.FileName;

            // Run time is measured in local time against the process start time and returned in
            // milliseconds.
            var runTime = DateTime.Now - process.StartTime;

            return new ProcessInfo(id, name, filePath, (long)runTime.TotalMilliseconds);
        }
        catch
        {
            // A single unreadable field, such as the main module path, makes the whole lookup
            // return null.
            return null;
        }
    }

    /// <summary>
    /// Gets all processes with the given name.
    /// </summary>
    /// <returns>An array of process ids;</returns>
    /// <remarks>
    /// This API method only supports filtering by the process name not including the extension (.exe on Windows).
    /// </remarks>
    public int[] GetProcessesByName(GetProcessesByNameArgs args)
    {
        try
        {
            var processes = Process.GetProcessesByName(args.Name);

            var processPathSubstring = args.ProcessPathSubstring;
            // A null substring skips the path filter; when set, the match is case-sensitive.
            if (processPathSubstring != null)
            {
                // A process whose path cannot be read is left out of the result.
                processes = processes.Where(p => MainModulePathContains(p, processPathSubstring)).ToArray();
            }
            return processes.Select(p => p.Id).ToArray();
        }
        catch
        {
            return Array.Empty<int>();
        }
    }

    private static bool MainModulePathContains(Process process, string substring)
    {
        try
        {
            return process.MainModule.FileName.Contains(substring);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Gets all processes with the given name and their command line.
    /// </summary>
    /// <returns>An array of process ids and command lines;</returns>
    public ProcessCommandLineInfo[] GetProcessesWithCommandLineByName(GetProcessesCommandLineByNameArgs args)
    {
        // Throws on non-Windows platforms instead of returning an empty result.
        if (!_platformResolver.IsWindows())
        {
            throw new Exception("This method is supported by windows only");
        }

        var name = args.Name;
        
        // A null or empty name returns an empty array without querying processes.
        if(string.IsNullOrEmpty(name))
        {
            return Array.Empty<ProcessCommandLineInfo>();
        }

        var strict = args.Strict;

        var processes = _processService.GetProcessesWithCommandLine(name, strict);
        
        return processes
            .Select(r => new ProcessCommandLineInfo(r.Key, r.Value))
            .ToArray();
    }

    /// <summary>
    /// Gets the command line and pid by a given processId.
    /// </summary>
    /// <returns>The process id and its command line, or null for an invalid id.</returns>
    public ProcessCommandLineInfo? GetProcessWithCommandLineById(int pid)
    {
        if (!_platformResolver.IsWindows())
        {
            throw new Exception("This method is supported by windows only");
        }

        // Ids of zero or below return null without a lookup; a positive id always yields a result,
        // even when its command line is null.
        if (pid <= 0)
        {
            return null;
        }

        var commandLine = _processService.GetProcessCommandLine(pid);

        return new ProcessCommandLineInfo(pid, commandLine);
    }
}

public class ProcessCommandLineInfo
{
    public int ProcessId { get; }
    public string? CommandLine { get; }

    public ProcessCommandLineInfo(int processId, string? commandLine)
    {
        ProcessId = processId;
        CommandLine = commandLine;
    }
}

public class ProcessInfo
{
    public int Id { get; }
    public string Name { get; }
    public string FilePath { get; }
    public long TotalRunTime { get; }

    public ProcessInfo(int id, string name, string filePath, long totalRunTime)
    {
        Id = id;
        Name = name;
        FilePath = filePath;
        TotalRunTime = totalRunTime;
    }
}
