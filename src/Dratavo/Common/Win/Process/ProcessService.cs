/*
 * Runs one WMI query against Win32_Process for processes whose name contains the given text, and
 * returns each match's command line keyed by process id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using Dratavo.Logging;
using Microsoft.Win32;

namespace Dratavo.Common.Win.Process
{
  public interface IProcessService
  {
    Dictionary<int, string> GetProcessesWithCommandLine(string name);
  }

  public class ProcessService : IProcessService
  {
    private readonly ILogger _logger;

    public ProcessService(ILogger logger)
    {
      _logger = logger;
    }

    public Dictionary<int, string> GetProcessesWithCommandLine(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentException("Name cannot be null or empty");
      }
      var processesWithCommandLine = new Dictionary<int, string>();
      // Doubles backslashes and escapes single quotes so the name stays inside the quoted WQL
      // string literal.
      var escapedName = name.Replace("\\", "\\\\").Replace("'", "\\'");
      // Wrapping the name in % makes LIKE match a substring, so "note" matches "notepad.exe".
      var selectQuery = "SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name LIKE '%" + escapedName + "%'";
      using (var searcher = new ManagementObjectSearcher(selectQuery))
      {
        using (var objCollection = searcher.Get())
        {
          foreach (var item in objCollection)
          {
            var processId = Convert.ToInt32(item["ProcessId"]);
            var commandLine = item["CommandLine"] as string;
            // A match with a null or empty command line is left out of the result.
            if (!string.IsNullOrEmpty(commandLine))
            {
              // The indexer overwrites rather than throwing if an id repeats.
              processesWithCommandLine[processId] = commandLine;
            }
          }
        }
      }
      return processesWithCommandLine;
    }
  }
}
