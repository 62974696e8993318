namespace Dratavo.Games.Minecraft.Utility
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using Dratavo.Common.Extensions;
    using Dratavo.FenlaLia.Localization;
    using Dratavo.Games.Minecraft.Models;
    using Dratavo.Logging;

    /// <summary>
    /// Utility class for finding the active Java runtimes and information about it.
    /// </summary>
    public static class JavaFinder
    {
        /// <summary>
        /// Checks if the currently selected Java executable is a supported version.
        /// </summary>
        /// <returns>True if the currently selected Java executable is supported, false otherwise
        ///            or if the version cannot be determined.</returns>
        public static bool IsSelectedJavaVersionValid()
        {
            var javaExecutable = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ForgeJavaExecutable);
            return IsJavaVersionValid(javaExecutable);
        }

        public static bool IsDefaultJavaVersionValid()
        {
            var javaPath = GetDefaultJavaExecutablePath();
            if (javaPath.IsNullOrEmpty())
            {
                return false;
            }

            return IsJavaVersionValid(javaPath);
        }

        /// <summary>
        /// Falls back to the default runtime when the selected executable is missing, cannot be
        /// probed or is unsupported. It can still return null.
        /// </summary>
        public static JavaInfo GetSelectedJavaInfo ()
        {
            var selectedJavaInfo = GetJavaInfo(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ForgeJavaExecutable));
            if (ValidateJavaInfo(selectedJavaInfo))
            {
                return selectedJavaInfo;
            }

            return GetDefaultJavaRuntimeExe();
        }

        /// <summary>
        /// Any failure while probing the executable yields null, so callers treat it like an unset
        /// path.
        /// </summary>
        private static JavaInfo GetJavaInfo(string javaExe)
        {
            if (string.IsNullOrEmpty(javaExe))
            {
                return null;
            }

            try
            {
                return JavaInfo.BuildFromJavaPath(javaExe);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the active runtime directory and returns it, if the directory
        /// is valid. If the directory is unable to be determined or is invalid
        /// null is returned.
        /// </summary>
        /// <returns>A <see cref="JavaInfo" /> containing the active Java Runtime. If the path is determined to be invalid, null is returned.</returns>
        public static JavaInfo GetDefaultJavaRuntimeExe()
        {
            var javaPath = GetDefaultJavaExecutablePath();
            if (javaPath.IsNullOrEmpty())
            {
                return null;
            }

            var javaInfo = GetJavaInfo(javaPath);
            if (ValidateJavaInfo(javaInfo))
            {
                return javaInfo;
            }

            return null;
        }

        private static string GetPlatformDefaultJavaRuntimeLocation()
        {
            return "bin/java";
        }

        /// <summary>
        /// Executes a shell command and returns the output.
        /// </summary>
        /// <param name="cmd">The shell command to execute.</param>
        /// <param name="args">The command line arguments.</param>
        /// <param name="useStandardError">If true, returns standard error instead of standard output.</param>
        /// <param name="waitTimeout">The number of milliseconds to wait for a response.</param>
        /// <returns>The shell output.</returns>
        public static string ShellOutput(string cmd, string args = "", bool useStandardError = false, int waitTimeout = int.MaxValue)
        {
            try
            {
                var p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = cmd,
                        Arguments = args,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };

                var result = string.Empty;

                p.Start();

                // Both streams are drained while waiting so the process cannot block on a full pipe.
                var standardOutputTask = p.StandardOutput.ReadToEndAsync();
                var standardErrorTask = p.StandardError.ReadToEndAsync();

                // On timeout the process is killed and null is returned. Null is also returned on
                // any exception, which distinguishes both cases from empty output.
                if (!p.WaitForExit(waitTimeout))
                {
                    p.Kill();
                    Logger.Warn(new TimeoutException(), "[JavaFinder] Timeout value of {0}ms exceeded waiting for process response ({1}".FormatWith(waitTimeout.ToString(), cmd));
                    return null;
                }

                if (useStandardError)
                {
                    result += standardErrorTask.Result.Replace("\r", string.Empty).Replace("\n", string.Empty);
                }
                else
                {
                    result += standardOutputTask.Result.Replace("\r", string.Empty).Replace("\n", string.Empty);
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to ShellOutput() on '{0} {1}'".FormatWith(cmd, args));
                return null;
            }
        }

        private static bool ValidateJavaInfo(JavaInfo javaInfo)
        {
            if (javaInfo == null)
            {
                return false;
            }

            return javaInfo.SupportedVersion;
        }

        private static bool IsJavaVersionValid(string javaExecutablePath)
        {
            return ValidateJavaInfo(GetJavaInfo(javaExecutablePath));
        }

        /// <summary>
        /// Constructs the full Java runtime path using the JavaRuntimeRoot and the known runtime directories.
        /// </summary>
        /// <returns>The default Java Executable location. Returns null if Java root is not set.</returns>
        private static string GetDefaultJavaExecutablePath()
        {
            var javaRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings?.JavaRuntimeRoot);
            if (javaRoot.IsNullOrEmpty())
            {
                return null;
            }

            return Path.Combine(javaRoot, $"Jre_21/{GetPlatformDefaultJavaRuntimeLocation()}");
        }
    }
}
