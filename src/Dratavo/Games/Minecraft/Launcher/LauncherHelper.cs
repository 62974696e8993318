/*
 * Detects and terminates the game's launcher processes. The platform is chosen from
 * Environment.OSVersion.Platform: Win32NT takes the Windows path and every other value takes the
 * Mac path. On Windows, two process names are matched. On the Mac, processes named "launcher" are
 * kept only when their main module path contains the app bundle prefix. Windows kills each match
 * and waits a bounded time, logging failures; the Mac path repeats lookup and kill up to four
 * times and swallows errors.
 */
using Dratavo.Logging;
using System;
using System.Diagnostics;
using System.Linq;

namespace Dratavo.Games.Minecraft.Launcher
{
    /// <summary>
    /// The public methods use the Windows variants on Windows and the Mac variants elsewhere.
    /// </summary>
    class LauncherHelper
    {
        public static readonly string kMicrosoftMCLauncherProtocol = "ms-xbl-6af6e7cc";
        public static readonly string kMinescraftLauncherProcNameLandeZo = "minecraft";
        private static readonly string kMinescraftLauncherProcNameMojang = "MinecraftLauncher";
        private static readonly string kMacMinecraftLauncherProcName = "launcher";
        private static readonly string kMacMinecraftAppPathPrefix = "Minecraft.app/Content";
        /// <summary>
        /// Upper bound for each process's wait after a kill on Windows, so the total grows with the
        /// number of matches.
        /// </summary>
        private static readonly int kWaitForExitMilliseconds = 3000;

        public static bool AreProcessesRunning()
        {
            // On the Mac path, any error while enumerating processes is reported as not running.
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? AreProcessesRunningWin() : AreProcessesRunningMac();
        }

        public static void KillAllRunningProcesses()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                KillMinecraftLauncherWin();
            else
                KillMinecraftLauncherMac();
        }

        private static bool AreProcessesRunningMac()
        {
            try
            {
                var process = GetMacRunningMinecraftLauncherProcess();
                return process != null;
            }
            catch
            {
                return false;
            }
        }

        private static bool AreProcessesRunningWin()
        {
            // A running process under either name is enough; the loop returns on the first hit.
            var processNames = new[]
            {
                kMinescraftLauncherProcNameLandeZo,
                kMinescraftLauncherProcNameMojang
            };

            foreach (var processName in processNames)
            {
                if (AreProcessesRunningByName(processName))
                    return true;
            }

            return false;
        }

        private static void KillMinecraftLauncherMac()
        {
            try
            {
                // Caps the loop at four kills, so a process that keeps being found cannot loop
                // forever. An exception from a lookup or a kill silently ends the remaining
                // attempts.
                var attempts = 4;
                var process = GetMacRunningMinecraftLauncherProcess();
                while (process != null && attempts > 0)
                {
                    // Kill does not wait for the process to exit, so the next lookup may find the
                    // same process again, which is why the loop re-queries.
                    process.Kill();
                    process = GetMacRunningMinecraftLauncherProcess();
                    attempts -= 1;
                }
            }
            catch
            {
            }
        }

        private static void KillMinecraftLauncherWin()
        {
            var processNames = new[]
            {
                kMinescraftLauncherProcNameLandeZo,
                kMinescraftLauncherProcNameMojang
            };

            foreach (var processName in processNames)
                KillProcessesByName(processName);
        }

        private static void KillProcessesByName(string name)
        {
            // Each process is handled on its own, so a failed kill or wait is logged and the loop
            // moves on to the next one.
            foreach (var process in Process.GetProcessesByName(name))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, $"An error occured when attempting to kill the process {process.ProcessName}");
                }

                try
                {
                    // HasExited itself can throw, for example when access is denied; the catch
                    // below logs it.
                    if (process.HasExited)
                    {
                        continue;
                    }
                    // The result of WaitForExit is ignored, so a process still running after the
                    // timeout is left as it is.
                    process.WaitForExit(kWaitForExitMilliseconds);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, $"An error occured while waiting for the process {process.ProcessName} to exit");
                }
            }
        }

        private static bool AreProcessesRunningByName(string name)
        {
            var processes = Process.GetProcessesByName(name);
            if (processes.Length == 0)
                return false;
            return true;
        }

        private static Process GetMacRunningMinecraftLauncherProcess()
        {
            // Returns the first match only, or null when no process qualifies.
            var processes = Process.GetProcessesByName(kMacMinecraftLauncherProcName);
            foreach (var process in processes)
            {
                // Filters the generic process name "launcher" down to ones whose executable lives
                // inside the Minecraft app bundle; a process whose MainModule cannot be read is
                // skipped.
                try
                {
                    if (process.MainModule.FileName.Contains(kMacMinecraftAppPathPrefix))
                    {
                        return process;
                    }
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
