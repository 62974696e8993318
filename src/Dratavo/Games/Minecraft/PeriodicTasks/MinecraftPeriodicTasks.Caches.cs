/*
 * Works out the modpack update check interval in seconds from the user's setting, 3600 by default,
 * with 900 as the lower limit.
 */
using Dratavo.Logging;
using System;

namespace Dratavo.Games.Minecraft.PeriodicTasks
{
    partial class MinecraftPeriodicTasks
    {
        public const int kDefaultUpdateCheckInterval = 3600; // 60 minutes
        public const int kMinUpdateCheckInterval = 900; // 15 minutes

        /// <summary>
        /// Starts at construction, so the first update check waits a full interval.
        /// </summary>
        private DateTime _lastModpackUpdateCheck = DateTime.UtcNow;

        private static int ModpackUpdateCheckIntervalSeconds
        {
            get
            {
                int modpackUpdateCheckIntervalSeconds = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ModpackUpdateCheckInterval ?? kDefaultUpdateCheckInterval, kDefaultUpdateCheckInterval);
                // A value below 900 falls back to ModpackUpdateCheckInterval (3600) rather than
                // 900: 600 gives 3600, while 1200 stays 1200.
                if (modpackUpdateCheckIntervalSeconds < kMinUpdateCheckInterval)
                {
                    return (int)ModpackUpdateCheckInterval.TotalSeconds;
                }
                return modpackUpdateCheckIntervalSeconds;
            }
        }
    }
}
