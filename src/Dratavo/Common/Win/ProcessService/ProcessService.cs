/*
 * Finds running processes by name and reads each one's command line through a WMI Win32_Process
 * query, returning them keyed by process id. Processes whose command line comes back null,
 * including ones that exit between listing and the query, are left out. Any failure is logged with
 * the name and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using System.Management;
using Dratavo.Logging;

namespace Dratavo.Common.Win.ProcessService
{
    using Process = System.Diagnostics.Process;

    public class ProcessService : IProcessService
    {
        private readonly ILogger _logger;

        public ProcessService(ILogger logger)
        {
            _logger = logger;
        }

        public Dictionary<int, string> GetProcessesWithCommandLine(string name, bool strict)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name cannot be null or empty");
            }
            var results = new Dictionary<int, string>();

            IEnumerable<Process> processes;

            try
            {
                // Strict matching takes the exact process name; otherwise any process whose name
                // contains the text, compared ordinally and case-sensitively.
                if (strict)
                {
                    processes = Process.GetProcessesByName(name);
                }
                else
                {
                    processes = Process.GetProcesses().Where(p => p.ProcessName.Contains(name));
                }

                foreach (Process p in processes)
                {
                        String commandLine = GetProcessCommandLine(p.Id);
                        if (commandLine is not null)
                            results[p.Id] = commandLine;
                }
            }
            catch (Exception e)
            {
                _logger.Error($"CIM failure in {nameof(GetProcessesWithCommandLine)}('{name}'): {e}");
                throw;
            }

            return results;
        }


        /// <summary>
        /// Reads the command line through CIM (Win32_Process); null when the process is gone or
        /// its command line cannot be read.
        /// </summary>
        public String GetProcessCommandLine(int pid)
        {
            // The pid is an int, so only its digits enter the query text.
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + pid))
            using (var results = searcher.Get())
            {
                // Yields null when no row matches or CommandLine is not a string.
                return results.Cast<ManagementBaseObject>().Select(o => o["CommandLine"] as string).FirstOrDefault();
            }
        }
    }
}
