/*
 * Holds the settings for one modpack launch as a plain data object. The constructor copies each
 * argument into a public, mutable field. The last three arguments are optional, so callers can
 * leave out process termination, the Java path and environment variables.
 */
using Dratavo.Logging;
using System.Collections.Generic;

namespace Dratavo.Domain.Minecraft.Launcher
{
    /// <summary>
    /// These are the three launcher visibility choices that a command carries in
    /// LauncherVisibility.
    /// </summary>
    public enum MinecraftLauncherVisibilityOption
    {
        Close,
        Keep,
        Hide,
    }

    public class LaunchModpackCommand
    {
        public MinecraftLauncherVisibilityOption LauncherVisibility;
        public LauncherType LauncherType;
        public bool ShowGameLog;
        public int ResolutionHeight;
        public int ResolutionWidth;
        public string AdditionalJavaArgs;
        /// <summary>
        /// This is false when the constructor argument is left out.
        /// </summary>
        public bool TerminateRunningProcesses;
        /// <summary>
        /// This is null unless the caller passes a path. The constructor does not check it.
        /// </summary>
        public string JavaInstallationPath;
        /// <summary>
        /// This is null when left out, so readers must handle a missing dictionary as well as an
        /// empty one.
        /// </summary>
        public IReadOnlyDictionary<string, string> EnvironmentVariables;

        public LaunchModpackCommand(
            MinecraftLauncherVisibilityOption launcherVisibility,
            LauncherType launcherType,
            bool showGameLog,
            int resolutionHeight,
            int resolutionWidth,
            string additionalJavaArgs,
            bool terminateRunningProcesses = false,
            string javaInstallationPath = null,
            IReadOnlyDictionary<string, string> environmentVariables = null
        )
        {
            LauncherVisibility = launcherVisibility;
            LauncherType = launcherType;
            ShowGameLog = showGameLog;
            ResolutionHeight = resolutionHeight;
            ResolutionWidth = resolutionWidth;
            AdditionalJavaArgs = additionalJavaArgs;
            TerminateRunningProcesses = terminateRunningProcesses;
            JavaInstallationPath = javaInstallationPath;
            EnvironmentVariables = environmentVariables;
        }
    }
}
