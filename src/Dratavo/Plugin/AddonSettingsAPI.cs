/*
 * Applies addon settings that arrive as nullable fields. Update passes each field to its own
 * helper, and a null field is skipped, so a partial settings object changes only what it carries.
 * Most helpers write into the shared ElectronSettingsManager.Instance.Settings.AddonSettings and
 * do nothing when that object is null. The simultaneous-download helper also pushes the limit to
 * both install task managers, and the timeout helper keeps stored values between 300 and 1200
 * seconds.
 */
using Dratavo.Plugin.Utilities;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Addons;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.Launcher;
using Microsoft.Win32;
using Dratavo.Logging;

namespace Dratavo.Plugin
{

    internal class AddonSettingsAPI
    {
        public static void Update(AddonsSettings settings)
        {
            // This runs first, and its thread-limit changes apply even when the stored settings
            // object is null, because that check comes after them.
            UpdateAddonsSimultaneousDownloads(settings.SimultaneousDownloads);
            UpdateAddonsBackupSpace(settings.BackupSpaceInBytes);
            UpdateAddonsUpdateFrequency(settings.UpdateFrequencyInSecs);
            UpdateAddonsDownloadTimeout(settings.DownloadTimeoutInSecs);
        }

        static void UpdateAddonsBackupSpace(int? newSpace)
        {
            var settings = ElectronSettingsManager.Instance.Settings;
            if (settings == null) return;
            if (!newSpace.HasValue) return;

            settings.AddonSettings.BackupSpaceInBytes = newSpace;
        }

        static void UpdateAddonsUpdateFrequency(int? newUpdateFrequency)
        {
            var settings = ElectronSettingsManager.Instance.Settings;
            if (settings == null) return;
            if (!newUpdateFrequency.HasValue) return;

            settings.AddonSettings.UpdateFrequencyInSecs = newUpdateFrequency;
        }

        /// <summary>
        /// These are inclusive bounds that IsTimeoutInValidRange uses for both the override and the
        /// requested timeout.
        /// </summary>
        static readonly int kMinimumDownloadTimeoutInSecs = 300; // 5 minutes
        static readonly int kMaximumDownloadTimeoutInSecs = 1200; // 20 minutes
        static void UpdateAddonsDownloadTimeout(int? newDownloadTimeoutInSecs)
        {
            var settings = ElectronSettingsManager.Instance.Settings;
            if (settings == null) return;

            // An override value in the valid range takes precedence.
            var overrideTimeout = DownloadTimeoutRegistryOverrideValueInSecs();
            // An override inside the range wins, and the caller's value is ignored, whether it is
            // null or valid.
            if (IsTimeoutInValidRange(overrideTimeout))
            {
                settings.AddonSettings.DownloadTimeoutInSecs = overrideTimeout;
                return;
            }

            // Otherwise rely on the value we were given.
            if (!newDownloadTimeoutInSecs.HasValue) return;
            // An out-of-range request falls back to the minimum, not to the nearest bound: 60 and
            // 1500 both become 300.
            if (!IsTimeoutInValidRange(newDownloadTimeoutInSecs.Value))
            {
                newDownloadTimeoutInSecs = kMinimumDownloadTimeoutInSecs;
            }
            settings.AddonSettings.DownloadTimeoutInSecs = newDownloadTimeoutInSecs;
        }

        static void UpdateAddonsSimultaneousDownloads(int? newLimit)
        {
            // Null, zero and negative limits are dropped, so any limit that is applied is at least
            // 1.
            if (!newLimit.HasValue || newLimit < 1) return;

            var originalSimultaneousLimit = AddonGameInstance.InstallTaskManager.Config.ThreadLimit;
            // Only the addon manager's limit is compared, so an equal value there also skips the
            // Minecraft manager and the stored setting.
            if (newLimit == originalSimultaneousLimit) return;

            Logger.Info($"Update simultaneous downloads '{originalSimultaneousLimit}' => '{newLimit.Value}'");
            AddonGameInstance.InstallTaskManager.Config.ThreadLimit = newLimit.Value;
            MinecraftGameInstance.InstallTaskManager.Config.ThreadLimit = newLimit.Value;

            var settings = ElectronSettingsManager.Instance.Settings;
            if (settings == null) return;

            settings.AddonSettings.SimultaneousDownloads = newLimit;
        }

        static int DownloadTimeoutRegistryOverrideValueInSecs()
        {
            return 0;
        }

        static bool IsTimeoutInValidRange(int overrideTimeout)
        {
            return overrideTimeout >= kMinimumDownloadTimeoutInSecs && overrideTimeout <= kMaximumDownloadTimeoutInSecs;
        }
    }
}
