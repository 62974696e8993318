/*
 * Runs Minecraft background work on each DoPeriodicTasksAsync call: the modpack update check,
 * modpack stats, then an hourly refresh of the mod loader and game version caches. The partial
 * class files share the logger, repositories and per-task timestamps, and each task decides from
 * its own timestamp whether enough time has passed.
 */
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Mods;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Settings;
using Dratavo.Plugin.Analytics;
using Dratavo.FenlaLia;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Dratavo.Radium.Addons;

namespace Dratavo.Games.Minecraft.PeriodicTasks
{
    internal partial class MinecraftPeriodicTasks : IMinecraftPeriodicTasks
    {
        private static TimeSpan CacheUpdateInterval = TimeSpan.FromHours(1);

        /// <summary>
        /// Starts at construction, so the first cache refresh comes an hour after this object is
        /// created.
        /// </summary>
        private DateTime _lastUpdatedCaches = DateTime.UtcNow;

        private readonly IMinecraftVersionRepository _minecraftVersionRepository;
        private readonly IModLoaderRepository _modLoaderRepository;

        public MinecraftPeriodicTasks(IMinecraftVersionRepository minecraftVersionRepository, IModLoaderRepository modLoaderRepository, Dratavo.Logging.ILogger logger, IGameInstanceRepository gameInstanceRepository, IProjectUpdateService projectUpdateService, IModpackStatsService modpackStatsService, ISettingsRepository settingsRepository)
        {
            _minecraftVersionRepository = minecraftVersionRepository;
            _modLoaderRepository = modLoaderRepository;
            _logger = logger;
            _gameInstanceRepository = gameInstanceRepository;
            _projectUpdateService = projectUpdateService;
            _modpackStatsService = modpackStatsService;
            _settingsRepository = settingsRepository;
        }

        public async Task DoPeriodicTasksAsync()
        {
            try
            {
                // The update check and stats run on every call, ahead of the gates that guard only
                // the cache refresh; an exception in either skips the rest until the next call.
                await CheckForModpackUpdatesAsync();
                await SendModpackStats();

                if (IsIdle()) return;

                if (!DidCacheTimerElapsed()) return; // do not update if it hasn't been enough time.

                await PerformCacheUpdateAsync();
                // Recorded after PerformCacheUpdateAsync returns, and since that method swallows
                // its own errors, a failed refresh still resets the hourly timer.
                _lastUpdatedCaches = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private bool IsIdle()
        {
            return false;
        }

        private bool DidCacheTimerElapsed()
        {
            return _lastUpdatedCaches.HasTimeIntervalElapsedUtc(CacheUpdateInterval);
        }

        private async Task PerformCacheUpdateAsync()
        {
            try
            {
                // Mod loaders refresh before game versions; an exception in the first skips the
                // second this round.
                await _modLoaderRepository.UpdateCacheAsync(force: false);
                await _minecraftVersionRepository.UpdateCacheAsync(force: false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
