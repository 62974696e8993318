/*
 * Applies a ModSettings update to the live settings held by IElectronSettingsManager and to the
 * install task managers. Update calls one helper per field, and a null field leaves that setting
 * as it is, so callers can send partial updates. The download timeout is kept inside a 1200 to
 * 1800 second range, a new simultaneous download limit also reconfigures both install task
 * managers, and a new app content path resets and rescans the game instances that follow the
 * shared modding folder.
 */
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using System.Linq;

namespace Dratavo.Plugin.App.Services
{
    internal class ModSettingsService : IModSettingsService
    {
        public ModSettingsService(
            ILogger logger,
            IElectronSettingsManager electronSettingsManager,
            IGameInstanceRepository gameInstanceRepository,
            IInstallTaskManagerProvider installTaskManagerProvider,
            IGameInstanceScanService gameInstanceScanService)
        {
            _logger = logger;
            _electronSettingsManager = electronSettingsManager;
            _gameInstanceRepository = gameInstanceRepository;
            _gameInstanceScanService = gameInstanceScanService;
            _installTaskManagerProvider = installTaskManagerProvider;
        }

        public void Update(ModSettings modSettings)
        {
            // Each helper reads and null-checks Settings on its own, so a null Settings skips only
            // the writes to it while the thread limits are still applied.
            UpdateAddonsSimultaneousDownloads(modSettings.SimultaneousDownloads);
            UpdateAddonsBackupSpace(modSettings.BackupSpaceInBytes);
            UpdateAddonsUpdateFrequency(modSettings.UpdateFrequencyInSecs);
            UpdateAddonsDownloadTimeout(modSettings.DownloadTimeoutInSecs);
            UpdateAppContentPath(modSettings.AppContentPath);
        }

        /// <summary>
        /// Reads straight from the live settings, so it reflects the last value
        /// UpdateAppContentPath stored.
        /// </summary>
        public string GetAppContentPath() => _electronSettingsManager.Settings.AddonSettings.AppContentPath;

        private void UpdateAddonsBackupSpace(int? newSpace)
        {
            var settings = _electronSettingsManager.Settings;
            if (settings is null || newSpace is null)
            {
                return;
            }

            settings.AddonSettings.BackupSpaceInBytes = newSpace.Value;
        }

        private void UpdateAddonsUpdateFrequency(int? newUpdateFrequency)
        {
            var settings = _electronSettingsManager.Settings;
            if (settings is null || newUpdateFrequency is null)
            {
                return;
            }

            settings.AddonSettings.UpdateFrequencyInSecs = newUpdateFrequency.Value;
        }

        private void UpdateAddonsDownloadTimeout(int? newDownloadTimeoutInSecs)
        {
            var settings = _electronSettingsManager.Settings;
            if (settings is null)
            {
                return;
            }

            // An override inside the valid range wins over the passed value and is written even
            // when that value is null.
            var registryOverrideTimeout = DownloadTimeoutRegistryOverrideValueInSecs();
            if (IsTimeoutInValidRange(registryOverrideTimeout))
            {
                settings.AddonSettings.DownloadTimeoutInSecs = registryOverrideTimeout;
                return;
            }

            if (newDownloadTimeoutInSecs is null)
            {
                return;
            }

            // Any out-of-range value falls back to the minimum, not the nearest bound: 600 becomes
            // 1200, and 2000 also becomes 1200 rather than 1800.
            if (!IsTimeoutInValidRange(newDownloadTimeoutInSecs.Value))
            {
                newDownloadTimeoutInSecs = kMinimumDownloadTimeoutInSecs;
            }

            settings.AddonSettings.DownloadTimeoutInSecs = newDownloadTimeoutInSecs.Value;
        }

        /// <summary>
        /// valid download concurrency must be at least 1.
        /// </summary>
        /// <param name="newLimit">If this is null, the <see cref="IInstallTaskManager.Config.ThreadLimit"/> won't be changed</param>
        private void UpdateAddonsSimultaneousDownloads(int? newLimit)
        {
            // Null, zero and negative limits are ignored; for example 0 leaves both thread limits
            // and the stored value unchanged.
            if (newLimit is null || newLimit < 1)
            {
                return;
            }

            var oldLimit = _installTaskManagerProvider.AddonInstallTaskManager.Config.ThreadLimit;

            // Only the addon manager's limit is compared, so when it already matches, neither the
            // Minecraft manager nor the stored setting is touched.
            if (newLimit.Value == oldLimit)
            {
                return;
            }

            _logger.Info($"Update simultaneous downloads '{oldLimit}' => '{newLimit.Value}'");

            // Both install task managers get the same limit, and they are updated even when
            // Settings turns out null below.
            _installTaskManagerProvider.AddonInstallTaskManager.Config.ThreadLimit = newLimit.Value;
            _installTaskManagerProvider.MinecraftInstallTaskManager.Config.ThreadLimit = newLimit.Value;

            var settings = _electronSettingsManager.Settings;
            if (settings is null)
            {
                return;
            }

            settings.AddonSettings.SimultaneousDownloads = newLimit.Value;
        }

        /// <summary>
        /// Returns 0, which lies below the 1200-second minimum, so UpdateAddonsDownloadTimeout
        /// never takes the override branch.
        /// </summary>
        private int DownloadTimeoutRegistryOverrideValueInSecs()
        {
            return 0;
        }

        private void UpdateAppContentPath(string appContentPath)
        {
            // Null or empty paths are ignored, so the stored path cannot be cleared through this
            // method.
            if (string.IsNullOrEmpty(appContentPath))
            {
                return;
            }

            var settings = _electronSettingsManager.Settings;
            // Settings is null-checked here, like the other updates.
            if (settings is null || appContentPath == settings.AddonSettings.AppContentPath)
            {
                return;
            }

            settings.AddonSettings.AppContentPath = appContentPath;
            // Only instances flagged as using the shared modding folder follow the global content
            // path.
            var moddingGameInstances = _gameInstanceRepository.GetAll().Where(gameInstance => gameInstance.IsUsingModdingFolder);
            foreach (var gameInstance in moddingGameInstances)
            {
                // if the user has changed the instance's preference, don't for a re-init
                if (gameInstance.PreferenceModdingFolderPath is null)
                {
                    // Existing addons are removed and default sections rebuilt before the full
                    // scan, so the instance is repopulated from scratch.
                    gameInstance.RemoveAllAddons();
                    // add default sections
                    gameInstance.InitializeSections();
                    _gameInstanceScanService.RunFullScanAsync(gameInstance.Guid);
                }
            }
        }

        private bool IsTimeoutInValidRange(int overrideTimeout)
        {
            // Both bounds are inclusive: 1200 and 1800 pass, 1199 and 1801 do not.
            return overrideTimeout >= kMinimumDownloadTimeoutInSecs && overrideTimeout <= kMaximumDownloadTimeoutInSecs;
        }

        /// <summary>
        /// Download timeout bounds in seconds, that is 20 to 30 minutes.
        /// </summary>
        private static readonly int kMinimumDownloadTimeoutInSecs = 1200;
        private static readonly int kMaximumDownloadTimeoutInSecs = 1800;
        private readonly ILogger _logger;
        private readonly IElectronSettingsManager _electronSettingsManager;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IInstallTaskManagerProvider _installTaskManagerProvider;
        private readonly IGameInstanceScanService _gameInstanceScanService;

    }
}
