/*
 * Runs Minecraft housekeeping each time DoPeriodicTasksAsync is called: a modpack update check on
 * a configurable interval, a modpack stats send once per calendar day, and an hourly refresh of
 * the mod loader and Minecraft version caches. Each job keeps its own last-run timestamp in memory
 * and returns early until its interval has passed, so the caller can invoke the method as often as
 * it likes. The update and cache timestamps start at construction, so neither job runs on the
 * first call. The stats timestamp starts null and is seeded from the persisted settings date.
 */
using System;

using Dratavo.Logging;
using Dratavo.Radium.AppInstallation;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Settings;
using Dratavo.Plugin.Analytics;
using Dratavo.Radium.Addons;
using Dratavo.Radium.BackgroundServices;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Minecraft.BackgroundServices.Manipulators;
using Dratavo.Radium.Minecraft.Manipulators.AuthRegistration;
using Dratavo.Radium.Mods;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Radium.Minecraft.PeriodicTasks
{
    internal class MinecraftPeriodicTasks : IMinecraftPeriodicTasks
    {
        /// <summary>
        /// Values are in seconds: 3600 is the default and fallback modpack update interval, and 900
        /// is the smallest configured value accepted.
        /// </summary>
        public const int kDefaultUpdateCheckInterval = 3600;
        public const int kMinUpdateCheckInterval = 900;
        static TimeSpan CacheUpdateInterval = TimeSpan.FromHours(1);
        static TimeSpan ModpackUpdateCheckInterval = TimeSpan.FromSeconds(kDefaultUpdateCheckInterval);

        DateTime _lastUpdatedCaches;
        DateTime _lastModpackUpdateCheck;
        DateTime? _lastModpacksStatsSent;
        private readonly IMinecraftVersionRepository _minecraftVersionRepository;
        private readonly IModLoaderRepository _modLoaderRepository;
        private readonly ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModUpdateService _modUpdateService;
        private readonly IModpackStatsService _modpackStatsService;
        private readonly ISettingsRepository _settingsRepository;

        public MinecraftPeriodicTasks(
            IMinecraftVersionRepository minecraftVersionRepository, 
            IModLoaderRepository modLoaderRepository,
            ILogger logger,
            IGameInstanceRepository gameInstanceRepository,
            IModUpdateService modUpdateService,
            IModpackStatsService modpackStatsService,
            ISettingsRepository settingsRepository)
        {
            _lastUpdatedCaches = DateTime.UtcNow;
            _lastModpackUpdateCheck = DateTime.UtcNow;

            _minecraftVersionRepository = minecraftVersionRepository;
            _modLoaderRepository = modLoaderRepository;
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _modUpdateService = modUpdateService;
            _modpackStatsService = modpackStatsService;
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// The steps run in order inside one try, so an exception from the update check or the
        /// stats send is logged and skips the cache refresh for that call.
        /// </summary>
        public async Task DoPeriodicTasksAsync()
        {
            try
            {
                CheckForModpackUpdates();
                await SendModpackStats();

                if (IsIdle())
                {
                    return;
                }

                if (!DidCacheTimerElapsed())
                {
                    return;
                }

                await PerformCacheUpdateAsync();
                // Set after the refresh whatever its outcome, because PerformCacheUpdateAsync logs
                // and swallows its own errors.
                _lastUpdatedCaches = DateTime.UtcNow;
            }
            catch (global::System.Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private bool IsIdle()
        {
            return false;
        }

        private void CheckForModpackUpdates()
        {
            if (DateTime.UtcNow.Subtract(_lastModpackUpdateCheck).TotalSeconds < ModpackUpdateCheckIntervalSeconds)
                return;

            _logger.Info($"ModPack update interval of {ModpackUpdateCheckInterval.TotalMinutes} minutes has elapsed. Checking for modpack updates...");

            // Stamped before the update service is called, so a failure there is not retried until
            // the next interval.
            _lastModpackUpdateCheck = DateTime.UtcNow;

            // Only instances installed from a modpack count; user-created instances and those with
            // no modpack are skipped.
            var installedMinecraftModpacks = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>()
                .Where(instance => !instance.IsUserCreated && instance.InstalledModpack != null)
                .Select(modpack => modpack.InstalledModpack);

            _modUpdateService.CheckForUpdates(installedMinecraftModpacks);
        }

        private static int ModpackUpdateCheckIntervalSeconds
        {
            get
            {
                // A null setting becomes 3600. A value under 900 falls back to the 3600-second
                // default rather than to 900, so 600 gives 3600 while 1800 gives 1800.
                var modpackUpdateCheckInterval =  ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ModpackUpdateCheckInterval ?? kDefaultUpdateCheckInterval, kDefaultUpdateCheckInterval);
                if (modpackUpdateCheckInterval < kMinUpdateCheckInterval)
                    return (int)ModpackUpdateCheckInterval.TotalSeconds;

                return modpackUpdateCheckInterval;
            }
        }

        private async Task SendModpackStats()
        {
            if (_settingsRepository.SendModpackStats == false)
                return;

            DateTime? lastSaved = _settingsRepository.LastModpackStatsEventDate;
            // Adopts the persisted date when it is later than the in-memory one, so a later send
            // recorded in settings is honoured.
            if (_lastModpacksStatsSent == null || _lastModpacksStatsSent < lastSaved)
                _lastModpacksStatsSent = lastSaved;

            if (DidADayPass(_lastModpacksStatsSent) == false)
                return;

            _logger.Info($"Sending ModPack stats Last time was at {_lastModpacksStatsSent}.");

            var instances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>()
                .Where(instance => !instance.IsUserCreated && instance.InstalledModpack != null);

            if (instances.Any() == true)
            {
                await _modpackStatsService.SendModpackStatsEventAsync(instances);
            }

            //Regardless of could get modpack stats or not set new date
            _lastModpacksStatsSent = DateTime.UtcNow;
        }

        /// <summary>
        /// Compares calendar dates in UTC rather than 24-hour spans, so a send at 23:50 UTC allows
        /// another at 00:05 UTC the next day. A null date counts as due.
        /// </summary>
        private bool DidADayPass(DateTime? date)
        {
            if (date == null)
                return true;

            return DateTime.UtcNow.Date > date.Value.ToUniversalTime().Date;
        }

        private bool DidCacheTimerElapsed()
        {
            return _lastUpdatedCaches.HasTimeIntervalElapsedUtc(CacheUpdateInterval);
        }

        /// <summary>
        /// The mod loader cache refreshes first, so an exception there skips the version cache; any
        /// exception is logged rather than rethrown.
        /// </summary>
        private async Task PerformCacheUpdateAsync()
        {
            try
            {
                await this._modLoaderRepository.UpdateCacheAsync(false);
                await this._minecraftVersionRepository.UpdateCacheAsync(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
