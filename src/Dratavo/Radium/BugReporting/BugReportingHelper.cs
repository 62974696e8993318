/*
 * Gathers client diagnostics into bug reports and submits them through
 * Services.Instance.Bugs.Report. The public entry points (user reports, call-quality ratings,
 * crash reports, automatic exception reports and Electron crashes) each build a BugReport with a
 * title, type and message or exception details. They then all funnel into SubmitClientBugReport,
 * which fills in version, settings, system, game, time, log, crash-log, crash-dump and process
 * data before sending. Most collectors catch their own failures and return placeholder or error
 * text, so one broken source still lets the rest of the report go out. The only mutable shared
 * state is the Electron crash queue, which SafelySubmitElectronCrashReport reads and then empties.
 */
namespace Dratavo.Radium.BugReporting
{
    using Dratavo.Common;
    using Dratavo.Common.Extensions;
    using Dratavo.Common.Interop;
    using Dratavo.Common.IO;
    using Dratavo.Logging;
    using Dratavo.Radium.Desktop;
    using Dratavo.Radium.Desktop.Models.Settings.Laguna;
    using Dratavo.Radium.Games;
    using Dratavo.Radium.Metrics;
    using Dratavo.Radium.Properties;
    using Dratavo.Radium.Utilities;
    using Dratavo.ServiceClients;
    using Dratavo.ServiceClients.Contracts;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;

    [MirroredMethodService]
    public static class BugReportingHelper
    {
        /// <summary>
        /// Maps the type column of a debug log line to a log level; both LogProfile and Logging
        /// become Debug. A type not in this map makes the lookup throw inside GetLogsFromDir, where
        /// that line is handled as continuation text.
        /// </summary>
        private static readonly Dictionary<string, LogLevel> LogTypeMap = new Dictionary<string, LogLevel>
        {
            { "LogProfile", LogLevel.Debug },
            { "Logging", LogLevel.Debug },
            { "Warning", LogLevel.Warning },
            { "Error", LogLevel.Error },
        };

        /// <summary>
        /// Builds a report from the user's title, type and message only; every diagnostic field is
        /// filled later by SubmitClientBugReport.
        /// </summary>
        [MirroredMethod]
        public static void SubmitUserReport(string title, BugReportType type, string message)
        {
            var report = new BugReport
            {
                Title = title,
                Type = type,
                Message = message,
            };

            // Submission is passed to TaskEx.TryRun as a lambda rather than called inline;
            // SubmitClientBugReport also logs its own failures.
            TaskEx.TryRun(() => SubmitClientBugReport(report));
        }

        /// <summary>
        /// Completes a report with every diagnostic section and sends it; exe, when given, points
        /// at an executable whose nearby Logs folder is read as well. All failures, including a
        /// failed service result, are logged and never rethrown.
        /// </summary>
        public static void SubmitClientBugReport(BugReport report, string exe = null)
        {
            try
            {
                // Collect client stuff.
                report.ClientVersion = RadiumApp.ApplicationVersion.ToString();
                // These sections are filled in order and each overwrites whatever the caller had
                // set, so callers cannot pre-supply them.
                report.UserSettings = CollectUserSettings();
                report.SystemInformation = CollectSystemInformation();
                report.GameConfiguration = CollectGameConfigurationInformation();
                report.TimeConfiguration = CollectTimeConfigurationInformation();

                report.LogData = CollectLogData(exe);
                // Puts the tail of the crash log at the front of the caller's attachments; if that
                // fails the caller's array, possibly null, comes back unchanged.
                report.Attachments = AddCrashLogData(report.Attachments);

                // Attachments are copied into a list so crash dumps can be appended after the
                // crash log and caller files, giving the order crash.log, caller attachments,
                // dumps.
                var attachments = new List<BugReportAttachment>();
                if (report.Attachments != null)
                {
                    attachments.AddRange(report.Attachments);
                }

                // CollectCrashDumps is lazy, so the dump files are actually read here, inside this
                // try.
                attachments.AddRange(CollectCrashDumps());
                report.Attachments = attachments.ToArray();

                // Attach some Overmind stuff.
                report.LastAttemptedVoiceHostID = Laguna.Config<int>(s => s.Settings.Voice.LastAttemptedHostId, 0, false);
                report.IncompatibleProcesses = CollectIncompatibleProcessInformation();
                report.RunningProcesses = CollectRunningProcesses();

                // A response without Success is logged together with the result object; the report
                // is not retried.
                var result = Services.Instance.Bugs.Report(report);
                if (!result.Success)
                {
                    Logger.Error(R.BugReportingHelper_CrashlogHelper_CollectLogData_Cannot_submit_bug_report_Got_an_error_response___0_, result);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, R.BugReportingHelper_CrashlogHelper_CollectLogData_Cannot_submit_bug_report_Got_an_error_response___0_);
            }
        }

        /// <summary>
        /// Wraps a call-quality rating and free-text comments as a VoiceQuality report; the whole
        /// build-and-submit runs inside the TryRun lambda.
        /// </summary>
        public static void ReportCallQuality(int rating, string comments, string title)
        {
            TaskEx.TryRun(() =>
            {
                var report = new BugReport
                {
                    CallQuality = rating,
                    Title = title,
                    Message = comments,
                    Type = BugReportType.VoiceQuality,
                };

                SubmitClientBugReport(report);
            });
        }

        /// <summary>
        /// Reads a whole file into an attachment and caps its name at 64 characters while keeping
        /// the extension. For "x.dmp" the extension ".dmp" has 4 characters, so the stem is cut
        /// with Left to at most 60 before ".dmp" is added back.
        /// </summary>
        private static BugReportAttachment SerializeFile(FileInfo x)
        {
            var fileName = Path.GetFileNameWithoutExtension(x.Name);
            fileName = fileName.Left(64 - x.Extension.Length) + x.Extension;
            var attachment = new BugReportAttachment()
            {
                FileContents = FileEx.ReadAllBytes(x.FullName),
                FileName = fileName
            };
            return attachment;
        }

        /// <summary>
        /// Returns attachments for crash dumps in every logger directory whose last write was under
        /// 30 minutes ago. For example, a dump written 10 minutes ago is included and one written
        /// 45 minutes ago is not.
        /// </summary>
        private static IEnumerable<BugReportAttachment> CollectCrashDumps()
        {
            var crashDumps = new List<FileInfo>();
            foreach (var logsDirectory in Logger.LogDirs)
            {
                foreach (var dumpPath in Logger.GetCrashDumps(logsDirectory))
                {
                    var dump = new FileInfo(dumpPath);
                    if (DateTime.UtcNow - dump.LastWriteTimeUtc < TimeSpan.FromMinutes(30))
                    {
                        crashDumps.Add(dump);
                    }
                }
            }

            // Select is deferred: files are read only when the caller enumerates the result, and a
            // read error surfaces there.
            return crashDumps.Select(SerializeFile);
        }

        /// <summary>
        /// Builds a crash-type report from an exception, with an optional email and description in
        /// the message, then sends it through SubmitClientBugReport. includeStack controls whether
        /// the exception hash is sent as StackTraceHash, and exe is passed on for log collection.
        /// </summary>
        public static void SubmitCrashReport(Exception exception, string emailAddress, string description, BugReportType type = BugReportType.Crash, BugReportAttachment[] attachments = null, bool includeStack = true, string exe = null, int? overlayExitCode = null, byte? overlayGameState = null)
        {
            string exceptionDetails;
            string title;
            uint exceptionHash;
            try
            {
                // Switches the calling thread to en-us before the exception text is produced, so
                // culture-sensitive formatting in the details, and in everything formatted later
                // on this thread, uses en-us. The change is not reverted afterwards.
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-us");
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-us");

                title = exception.GetType().Name;
                exceptionDetails = exception.CompleteDetails();
                exceptionHash = exception.ComputeHash();
            }
            catch
            {
                // If even the name, details or hash cannot be computed, no report is sent and
                // nothing is logged.
                return;
            }

            var bugReport = new BugReport
            {
                Title = title,
                Type = type,
                Attachments = attachments,
                OverlayExitCode = overlayExitCode,
                OverlayGameState = overlayGameState,
            };

            if (includeStack)
            {
                bugReport.StackTraceHash = exceptionHash;
            }
            else
            {
                // Clears the hash explicitly so the report has no stack-trace hash when the stack
                // is excluded.
                bugReport.StackTraceHash = null;
            }

            // The email is added only when a description exists. With a description and an email,
            // the message is the description, a line break, the email label line and then the
            // email on its own line. An email given without a description is dropped.
            if (!string.IsNullOrEmpty(description))
            {
                var message = new StringBuilder(description);
                if (!string.IsNullOrWhiteSpace(emailAddress))
                {
                    message.AppendLine();
                    message.AppendLine(R.BugReportingHelper_CrashlogHelper_CollectLogData_Email__);
                    message.AppendLine(emailAddress);
                }

                bugReport.Message = message.ToString();
            }

            bugReport.ExceptionDetails = exceptionDetails;

            SubmitClientBugReport(bugReport, exe);
        }

        /// <summary>
        /// Sends a Crash report with no email and default options; any exception from the attempt
        /// is logged instead of propagating.
        /// </summary>
        public static void SafelySubmitAutoCrashReport(Exception exception, string description)
        {
            try
            {
                SubmitCrashReport(exception, null, description);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Turns a name-to-bytes dictionary into attachments, using the key as file name and the
        /// value as contents, and sends a MasterException report. A null dictionary throws inside
        /// the try and is only logged.
        /// </summary>
        public static void SafelySubmitAutoReportWithAttachments(Exception exception, string description, Dictionary<string, byte[]> attachments)
        {
            try
            {
                var attachmentsArray = attachments.Select(i => new BugReportAttachment { FileContents = i.Value, FileName = i.Key }).ToArray();
                SafelySubmitAutoReportInternal(exception, description, attachmentsArray);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Logs the exception with the description first, so it reaches the local log even if the
        /// submission below fails.
        /// </summary>
        public static void SafelySubmitAutoReport(Exception exception, string description)
        {
            try
            {
                Logger.Error(exception, R.Crash_caught_while_the_application_was_running_ + description);
                SafelySubmitAutoReportInternal(exception, description);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Shared builder for the automatic reports: the type is always MasterException, and the
        /// description goes into ApplicationLocation rather than Message. Unlike SubmitCrashReport,
        /// it leaves the thread culture and StackTraceHash untouched and passes no exe.
        /// </summary>
        private static void SafelySubmitAutoReportInternal(Exception exception, string description, BugReportAttachment[] attachments = null)
        {
            string exceptionDetails;
            string title;
            try
            {
                title = exception.GetType().Name;
                exceptionDetails = exception.CompleteDetails();
            }
            catch
            {
                return;
            }

            var bugReport = new BugReport
            {
                Title = title,
                Type = BugReportType.MasterException,
                Attachments = attachments,
            };

            if (!string.IsNullOrEmpty(description))
            {
                bugReport.ApplicationLocation = description;
            }

            bugReport.ExceptionDetails = exceptionDetails;

            SubmitClientBugReport(bugReport);
        }

        /// <summary>
        /// Returns a new array one longer than the input, with the last 64000 bytes of the crash
        /// log at index 0 and the originals shifted up by one. For example, two caller attachments
        /// become a three-element array with them at indexes 1 and 2.
        /// </summary>
        private static BugReportAttachment[] AddCrashLogData(BugReportAttachment[] attachments)
        {
            try
            {
                var newAttachments = new BugReportAttachment[attachments == null ? 1 : attachments.Length + 1];
                if (attachments != null)
                {
                    Array.Copy(attachments, 0, newAttachments, 1, attachments.Length);
                }

                newAttachments[0] = new BugReportAttachment()
                {
                    FileName = "crash.log",
                    FileContents = FileEx.ReadTailBytes(RadiumApp.CrashLogPath, 64000)
                };

                return newAttachments;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, R.BugReportingHelper_Error_including_the_Crash_Log_file_on_the_report_);
                return attachments;
            }
        }

        /// <summary>
        /// Formats UTC time, local time, the standard time-zone name and the daylight-saving flag,
        /// one per line. The DateTime values use default string conversion, so their format follows
        /// the current thread culture.
        /// </summary>
        private static string CollectTimeConfigurationInformation()
        {
            var timeDetails = "";

            timeDetails += R.Time_Configuration_ + DateTime.UtcNow + Environment.NewLine;
            timeDetails += R.Time_ + DateTime.Now + Environment.NewLine;
            timeDetails += R.Time_Zone_ + TimeZone.CurrentTimeZone.StandardName + Environment.NewLine;
            timeDetails += R.Is_daylight_saving_ + TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now) + Environment.NewLine;
            return timeDetails;
        }

        private static String GetProcessName()
        {
            return "CWH";
        }

        /// <summary>
        /// Builds a multi-line text block covering the OS, memory, CPU usage, display, adapters,
        /// install data and a per-process memory listing for processes named by GetProcessName.
        /// </summary>
        private static string CollectSystemInformation()
        {
            var performanceCounter = "";

            // Build the system description.
            try
            {
                // Any failure creating or reading the CPU counter is swallowed, and the percent
                // line then shows an empty value.
                using (var performanceCounterCpu = new PerformanceCounter("Processor", "% Processor Time"))
                {
                    performanceCounter = performanceCounterCpu.NextValue() + "%";
                }
            }
            catch
            {
            }

            var sysDetails = "";
            sysDetails += R.FenlaLia_Crash_Log__ + SystemInformationUtility.GetOperatingSystemName() + Environment.NewLine;
            sysDetails += R.Service_pack_ + Environment.OSVersion.ServicePack + Environment.NewLine;
            sysDetails += R.Version_ + SystemInformationUtility.GetOperatingSystemVersion() + Environment.NewLine;
            sysDetails += R.Working_Set_ + Environment.WorkingSet.ToFriendlyByteSize() + Environment.NewLine;

            sysDetails += R.Percent_Used_ + performanceCounter + Environment.NewLine;
            sysDetails += R.Display_Resolution_ + SystemInformationUtility.GetDisplayResolution() + Environment.NewLine;
            sysDetails += R.System_DPI_ + SystemInformationUtility.GetSystemDpi() + Environment.NewLine;

            foreach (var adapater in SystemInformationUtility.GetDisplayAdapaters())
            {
                // Adapter memory is divided by 1024 twice to give MB; for example 4294967296 bytes
                // prints as 4096. The two string.Empty arguments fill placeholders 4 and 5 of the
                // format string.
                sysDetails += R.Display_Adapter_ + string.Format(R.Drv__0__Mem__1__MB_Date_Version__2___3__RAMDAC__4_____5__BIOS__6_____, adapater.DriverDescription.Trim(' '), adapater.Memory / 1024 / 1024, adapater.DriverDate, adapater.DriverVersion, string.Empty, string.Empty, adapater.BIOSVersion) + Environment.NewLine;
            }

            sysDetails += R.Install_Data_ + SystemInformationUtility.GetInstallData() + Environment.NewLine;

            try
            {
                var overmindProcess = GetProcessName();
                sysDetails += R.Process_List_ + Environment.NewLine;
                var allLaguna = Process.GetProcessesByName(overmindProcess);
                long peakWorkingSetMemoryTotal = 0, workingSetMemoryTotal = 0;
                // Each process is handled in its own try, so one unreadable process is logged and
                // skipped while the totals keep summing the others.
                foreach (var p in allLaguna)
                {
                    try
                    {
                        var support = new ProcessEx(p);

                        var args = support.GetCommandLineArgs();

                        var cmdline = "";
                        if (args != null && args.Length > 0)
                        {
                            // Arguments are joined with a newline plus tab, so each one appears on
                            // its own indented line under the process entry.
                            cmdline = string.Join(Environment.NewLine + "\t", args);
                        }

                        peakWorkingSetMemoryTotal += support.PeakWorkingSet;
                        workingSetMemoryTotal += support.WorkingSet;

                        sysDetails += "\t" + R.ProcId_ + support.Id + R._Peak_Working_Size_ + support.PeakWorkingSet.ToFriendlyByteSize() + R._Working_Size_ + support.WorkingSet.ToFriendlyByteSize() + Environment.NewLine;
                        sysDetails += "\t" + cmdline + Environment.NewLine;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }

                sysDetails += R.Process_List_ + Environment.NewLine;
                sysDetails += R.Total_Peak_ + peakWorkingSetMemoryTotal.ToFriendlyByteSize() + Environment.NewLine;
                sysDetails += R.Total_Working_ + workingSetMemoryTotal.ToFriendlyByteSize() + Environment.NewLine;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return sysDetails;
        }

        /// <summary>
        /// Returns one incompatible-process identifier per line, a fixed message when there are
        /// none, or a fixed failure message if the check throws.
        /// </summary>
        private static string CollectIncompatibleProcessInformation()
        {
            try
            {
                var incompatibleProcesses = RunningProcessHelper.GetAllIncompatibleProcesses();
                return incompatibleProcesses.Count == 0 ? R.No_incompatible_processes_found : string.Join(Environment.NewLine, incompatibleProcesses.Select(p => p.LongIdentifier).ToArray());
            }
            catch
            {
                return R.Unable_to_check_for_incompatible_processes;
            }
        }

        /// <summary>
        /// Each property is read through TryGet, so a process that denies access to some fields
        /// still produces an entry, with 0, an empty name, a null full name or the current UTC time
        /// as fallbacks.
        /// </summary>
        private static BugReportProcess ProcessExToBugReportProcess(ProcessEx p, BugReportProcessType type)
        {
            return new BugReportProcess()
            {
                ID = TryGet(() => p.Id, 0),
                Name = TryGet(() => p.ProcessName, ""),
                FullName = TryGet(() => p.MainModuleFileName, null),
                StartTime = TryGet(() => GetStartTimeSafe(p), DateTime.UtcNow),
                Type = type
            };
        }

        /// <summary>
        /// Reading StartTime can throw for some processes; the current UTC time stands in then.
        /// DebuggerStepThrough keeps the debugger from stepping into this method.
        /// </summary>
        [DebuggerStepThrough]
        private static DateTime GetStartTimeSafe(ProcessEx process)
        {
            try
            {
                return process.StartTime;
            }
            catch
            {
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Evaluates f and returns the fallback on any exception, with nothing logged.
        /// </summary>
        private static T TryGet<T>(Func<T> f, T @default = default(T))
        {
            try
            {
                return f();
            }
            catch
            {
                return @default;
            }
        }

        /// <summary>
        /// Lists processes from ProcessEx.GetProcesses, sorted by name and tagged TaskList. On
        /// failure it returns a single entry whose Name carries the error message, so the report
        /// still shows why the list is empty.
        /// </summary>
        private static BugReportProcess[] CollectRunningProcessesTaskList()
        {
            try
            {
                var tasklist = ProcessEx.GetProcesses("tasklist");
                return tasklist
                    .OrderBy(p => p.ProcessName)
                    .Select(p => ProcessExToBugReportProcess(p, BugReportProcessType.TaskList))
                    .ToArray();
            }
            catch (Exception e)
            {
                return new BugReportProcess[]
                {
                    new BugReportProcess { Name = R.Error_with_Process_Listing_ + e.Message }
                };
            }
        }

        /// <summary>
        /// Turns the saved process-list log into Snapshot entries, treating each line as a path.
        /// Name is the file-name part and FullName the whole line, while ID is 0 and StartTime is
        /// the current time. A missing file gives an empty array, and an error gives one entry
        /// carrying the message.
        /// </summary>
        private static BugReportProcess[] CollectRunningProcessesToFile()
        {
            try
            {
                var filePath = Path.Combine(RadiumApp.LogPath, RadiumApp.ProcessListLogPath);
                if (!File.Exists(filePath))
                    return new BugReportProcess[0];

                // StringSplitOptions.None keeps empty lines, and each of them also becomes an
                // entry.
                var lines = FileEx.ReadAllText(filePath).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                return lines.Select(p => new BugReportProcess()
                {
                    ID = 0,
                    Name = Path.GetFileName(p),
                    FullName = p,
                    StartTime = DateTime.UtcNow,
                    Type = BugReportProcessType.Snapshot
                }).ToArray();
            }
            catch (Exception e)
            {
                return new BugReportProcess[]
                {
                    new BugReportProcess { Name = R.Error_with_Running_Process_Listing_ + e.Message }
                };
            }
        }

        /// <summary>
        /// Live entries come first, followed by snapshot entries. Null is returned only if the
        /// concatenation itself throws, since both sources catch their own errors.
        /// </summary>
        private static BugReportProcess[] CollectRunningProcesses()
        {
            try
            {
                var runningProcesses = CollectRunningProcessesTaskList().Concat(CollectRunningProcessesToFile()).ToArray();
                return runningProcesses;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, R.Error_collecting_process_list_);
                return null;
            }
        }

        private static string CollectUserSettings()
        {
            return SystemInformationUtility.GetUserSettings();
        }

        /// <summary>
        /// Joins each game instance's bug-report details, separated by newlines placed only between
        /// entries. If the instance list cannot be read the result is an empty string, and an
        /// instance whose details throw is silently left out.
        /// </summary>
        private static string CollectGameConfigurationInformation()
        {
            var gameList = "";
            List<IGameInstance> gameInstances;
            try
            {
                gameInstances = GameInstanceDatabase.Instance.GamesInstances.ToList();
            }
            catch
            {
                return gameList;
            }

            foreach (var instance in gameInstances)
            {
                try
                {
                    if (gameList.Length > 0)
                    {
                        gameList += Environment.NewLine;
                    }

                    gameList += instance.GetBugReportDetails();
                }
                catch
                {
                }
            }

            return gameList;
        }

        /// <summary>
        /// Builds one text block from several logs: the debug log near exe when one is given, then
        /// up to four recent files from each logger group. Sections are separated by dashed lines,
        /// and any unexpected failure returns error text instead of throwing.
        /// </summary>
        private static string CollectLogData(string exe)
        {
            try
            {
                var logs = new StringBuilder(64 * 1000);

                logs.AppendLine(R.Laguna_Log___);
                var logContentTotalSize = 0;
                // logContentTotalSize counts sections already written, not bytes; it only decides
                // whether a dashed separator goes before the next file.
                if (!string.IsNullOrEmpty(exe))
                {
                    try
                    {
                        var sibling = new FileInfo(exe).Directory;
                        var parentSibling = sibling.GetParentOf("Logs");
                        // Reads the Logs folder under the directory GetParentOf returns, or under
                        // the exe's own directory when that call returns null. A missing log file
                        // or bad header throws here and becomes an error section.
                        logs.AppendLine(GetLogsFromDir(parentSibling ?? sibling));
                        logContentTotalSize++;
                    }
                    catch (Exception ex)
                    {
                        logs.AppendLine(ReadAsLog(ex, exe));
                        logContentTotalSize++;
                    }
                }

                Logger.Flush();
                var laguna = new List<string>();
                var overmind = new List<string>();
                foreach (var logDir in Logger.LogDirs)
                {
                    (logDir.EndsWith("logs") ? laguna : overmind).AddRange(Logger.GetLogs(logDir));
                }

                List<string> logFiles = new List<string>();
                var cutoff = DateTime.UtcNow - TimeSpan.FromHours(24);
                // Only files written in the last 24 hours qualify, newest first, up to four per
                // group, so at most eight files are read.
                logFiles.AddRange(GetModifiedNewer(laguna, cutoff, 4));
                logFiles.AddRange(GetModifiedNewer(overmind, cutoff, 4));

                var loglen = 0;
                foreach (var file in logFiles)
                {
                    if (logContentTotalSize > 0)
                    {
                        logs.AppendLine("--------------------------------------------------------------------------------");
                    }

                    try
                    {
                        // An empty file and a file that would push the total over the cap are both
                        // turned into exceptions, so they share the same error-entry path below.
                        string log = FileEx.ReadAllText(file);
                        if (string.IsNullOrEmpty(log))
                        {
                            throw new Exception("Log file is empty");
                        }

                        var logLen = Encoding.UTF8.GetByteCount(log);
                        // The cap is 5 * 1024 * 1024 = 5242880 bytes of UTF-8 log text across the
                        // files in this loop. For example, with 4 MB already added, a 2 MB file is
                        // replaced by an error entry. loglen stays at 4 MB, so a later 500 KB file
                        // still fits.
                        if (logLen + loglen > 5 * 1024 * 1024) // 5mb
                        {
                            throw new Exception("Too much overall log content");
                        }

                        loglen += logLen;
                        logs.Append(log);
                    }
                    catch (Exception ex)
                    {
                        logs.AppendLine(ReadAsLog(ex, file));
                    }

                    logContentTotalSize++;
                }

                logs.AppendLine();
                logs.AppendLine(R.Laguna_Log__);

                return logs.ToString();
            }
            catch (Exception ex)
            {
                return R._Error_reading_the_current_logs_ + ex.CompleteDetails();
            }
        }

        /// <summary>
        /// Returns the paths whose last write time is at or after cutoff, and a default cutoff
        /// disables that filter. When count is positive, only the newest count paths are kept in
        /// descending time order; otherwise the input order is preserved. The result is lazy, so
        /// write times are read when it is enumerated.
        /// </summary>
        private static IEnumerable<string> GetModifiedNewer(IEnumerable<string> logs, DateTime cutoff, int count = -1)
        {
            IEnumerable<ai<string, DateTime>> sequenceEx = from path in logs
                                                           select new ai<string, DateTime>(path, File.GetLastWriteTimeUtc(path));

            if (cutoff != default(DateTime))
            {
                sequenceEx = from x in sequenceEx
                             where x.LastUpdate >= cutoff
                             select x;
            }

            if (count > 0)
            {
                sequenceEx = (from x in sequenceEx
                              orderby x.LastUpdate descending
                              select x).Take<ai<string, DateTime>>(count);
            }

            return from x in sequenceEx
                   select x.Path;
        }

        /// <summary>
        /// Wraps a read failure as a serialized log holding one Error entry with the exception, so
        /// it can sit among real log contents. If the path calls throw, the original string is kept
        /// as the log name.
        /// </summary>
        private static string ReadAsLog(Exception ex, string file)
        {
            try
            {
                file = Path.GetFileName(Path.GetDirectoryName(file));
            }
            catch
            {
                // best effort
            }

            var log = new LogFile
            {
                Name = file,
                LogEntries = new[]
                {
                    new LogFileEntry
                    {
                        Timestamp = DateTime.UtcNow,
                        Level = LogLevel.Error,
                        Message = R.Laguna_overmind_tried_to_read_this_file_but_encountered_an_error_while_doing_so_,
                        Error = new LogFileError(ex)
                    },
                }
            };

            return Logger.Serialize(log);
        }

        /// <summary>
        /// Parses the newest Debug_*.Log in dir's Logs folder into a serialized log. The first line
        /// must contain the creation marker followed by a date; that date is parsed with the
        /// current culture and converted to UTC. First and the header parsing throw if there are no
        /// files or the marker is absent, and CollectLogData catches that.
        /// </summary>
        private static string GetLogsFromDir(DirectoryInfo dir)
        {
            var currentLog = Directory.EnumerateFiles(Path.Combine(dir.FullName, "Logs"), "Debug_*.Log").OrderByDescending(File.GetLastWriteTimeUtc).First();
            using (var reader = FileEx.OpenText(currentLog))
            {
                var line = reader.ReadLine();
                var marker = "// Log file created ";
                var index = line.IndexOf(marker, StringComparison.InvariantCulture);
                var timestampString = line.Substring(index + marker.Length);
                var timestamp = DateTime.Parse(timestampString).ToUniversalTime();
                var log = new LogFile { Name = "Debug Log File", Start = timestamp, };
                var entries = new List<LogFileEntry>();
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        // Splits into at most five fields so '|' characters in the message stay
                        // inside the last field. Lines with fewer fields are skipped silently.
                        var values = line.Split(new[] { '|' }, 5);
                        if (values.Length < 5)
                        {
                            continue;
                        }

                        // Field 0 is elapsed seconds added to the header time, and field 1 has its
                        // last two characters removed before being parsed as memory. Field 2 is
                        // unused. For example, "12.5|3400KB|x|Error|boom" gives start plus 12.5 s,
                        // 3400, level Error and the message boom.
                        var elapsedTime = TimeSpan.FromSeconds(double.Parse(values[0]));
                        var memory = float.Parse(values[1].Remove(values[1].Length - 2));
                        var logType = values[3].Trim();
                        var logContents = values[4].Trim();
                        if (logContents == R.Design_Data_Generation || logContents == "-----------------------Redacted-----------------------")
                            continue;
                        var logFileEntry = new LogFileEntry
                        {
                            Timestamp = timestamp + elapsedTime,
                            Level = LogTypeMap[logType],
                            MemoryKB = memory,
                            Message = logContents,
                        };

                        // A message starting with "[" is tried as JSON; if it parses, the token
                        // goes into Data and the message is replaced by a fixed label, and
                        // otherwise the raw text stays.
                        if (logContents.StartsWith("["))
                        {
                            try
                            {
                                logFileEntry.Data = JToken.Parse(logContents);
                                logFileEntry.Message = R.Data_object;
                            }
                            catch
                            {
                                // It wasn't valid json: keep going
                            }
                        }

                        entries.Add(logFileEntry);
                    }
                    catch (Exception ex)
                    {
                        // Some extra data should be appended to the last entry, eg a stack trace.
                        var lastEntry = entries.Count > 0 ? entries[entries.Count - 1] : null;
                        if (lastEntry != null && lastEntry.Data == null)
                        {
                            lastEntry.Data = new List<string>();
                        }

                        var list = lastEntry?.Data as ICollection<string>;
                        if (list != null)
                        {
                            list.Add(line);
                            continue;
                        }

                        entries.Add(new LogFileEntry()
                        {
                            Timestamp = timestamp,
                            Level = LogLevel.Error,
                            Message = line,
                            Error = new LogFileError(ex)
                        });
                    }
                }

                log.LogEntries = entries.ToArray();
                return Logger.Serialize(log);
            }
        }

        /// <summary>
        /// Reports only the first queued Electron crash: its dump bytes, if present, are attached
        /// as app.dmp.gz. The queue is then emptied with DequeueAll, so any later entries are not
        /// sent. With an empty queue, a placeholder ElectronCrashException is sent with no
        /// attachments.
        /// </summary>
        public static void SafelySubmitElectronCrashReport()
        {
            // FirstOrDefault reads the head of the queue without removing it; removal happens in
            // the DequeueAll call below.
            var dumpException = ElectronDumpExceptions.FirstOrDefault();
            var attachments = new Dictionary<string, byte[]>();
            if (dumpException?.File != null)
            {
                attachments.Add("app.dmp.gz", dumpException.File);
            }

            ElectronDumpExceptions.DequeueAll();
            SafelySubmitAutoReportWithAttachments(dumpException?.Exception ?? new ElectronCrashException("No dump and no exception"), "Electron had an uncaught error or crashed - check for dump", attachments);
        }

        /// <summary>
        /// Exposes the shared Electron crash queue; the getter is marked NoInlining.
        /// </summary>
        public static ConcurrentQueue<ElectronCrashInfo> ElectronDumpExceptions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return electronDumpExceptions;
            }
        }

        /// <summary>
        /// ConcurrentQueue lets entries be enqueued and read from different threads without extra
        /// locking; this single static instance is shared for the life of the process.
        /// </summary>
        private static ConcurrentQueue<ElectronCrashInfo> electronDumpExceptions = new ConcurrentQueue<ElectronCrashInfo>();
    }
}
