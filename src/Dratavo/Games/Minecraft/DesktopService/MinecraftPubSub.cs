using Dratavo.Logging;
using Dratavo.Games.Minecraft.DesktopService.Models;
using System;

namespace Dratavo.Games.Minecraft.DesktopService
{
    /// <summary>
    /// Static events shared across the process; handlers stay attached until removed and keep their
    /// targets alive.
    /// </summary>
    public class MinecraftPubSub
    {
        /// <summary>
        /// This event is raised whenever an profile install or update task for a profile has progress info.
        /// </summary>
        /// <remarks>
        /// Token is not guaranteed to be complete on any event raised. Must be checked for null.
        /// </remarks>
        public static event EventHandler<MinecraftInstanceTaskProgressChangedEventArgs> MinecraftInstanceTaskProgressChanged;
        /// <summary>
        /// This event is raised whenever a minecraft instance task has completed for any Minecraft instances.
        /// </summary>
        /// <remarks>
        /// Task could have completed because it failed, succeeded, or were rolled back.
        /// </remarks>
        public static event EventHandler<MinecraftInstanceTaskCompletedEventArgs> MinecraftInstanceTaskCompleted;

        /// <summary>
        /// This event is raised whenever an launcher install task has progress info.
        /// </summary>
        /// <remarks>
        /// Token is not guaranteed to be complete on any event raised. Must be checked for null.
        /// </remarks>
        public static event EventHandler<MinecraftLauncherInstallProgressEventArgs> MinecraftLauncherInstallProgressChanged;
        /// <summary>
        /// This event is raised whenever a minecraft launcher install task has completed for any Minecraft instances.
        /// </summary>
        /// <remarks>
        /// Task could have completed because it failed or succeeded.
        /// </remarks>
        public static event EventHandler<MinecraftLauncherInstallCompletedEventArgs> MinecraftLauncherInstallCompleted;

        /// <summary>
        /// Each raise method reads the event once via ?., so it does nothing when no handler is
        /// attached.
        /// </summary>
        [Obsolete("Use the event bus instead")]
        public static void RaiseMinecraftInstanceTaskCompleted(object sender, MinecraftInstanceTaskCompletedEventArgs e) {
            // Handlers run synchronously on the raising thread, and an exception from one stops
            // the rest from running.
            MinecraftInstanceTaskCompleted?.Invoke(sender, e);
        }

        [Obsolete("Use the event bus instead")]
        public static void RaiseMinecraftInstanceTaskProgressChanged(object sender, MinecraftInstanceTaskProgressChangedEventArgs e) {
            MinecraftInstanceTaskProgressChanged?.Invoke(sender, e);
        }

        [Obsolete("Use the event bus instead")]
        public static void RaiseMinecraftLauncherInstallProgressChanged(object sender, MinecraftLauncherInstallProgressEventArgs e) {
            MinecraftLauncherInstallProgressChanged?.Invoke(sender, e);
        }

        [Obsolete("Use the event bus instead")]
        public static void RaiseMinecraftLauncherInstallCompleted(object sender, MinecraftLauncherInstallCompletedEventArgs e) {
            MinecraftLauncherInstallCompleted?.Invoke(sender, e);
        }
    }
}
