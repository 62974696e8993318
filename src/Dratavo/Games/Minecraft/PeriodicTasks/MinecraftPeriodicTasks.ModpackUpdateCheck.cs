/*
 * Checks installed modpacks for updates at most once per configured interval, passing only
 * instances that are not user-created and have an installed modpack to the project update service.
 */
using Dratavo.Games.Minecraft;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Mods;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.PeriodicTasks
{
    partial class MinecraftPeriodicTasks
    {
        /// <summary>
        /// Default interval as a TimeSpan; also the fallback for settings below the minimum.
        /// </summary>
        private static TimeSpan ModpackUpdateCheckInterval = TimeSpan.FromSeconds(kDefaultUpdateCheckInterval);

        private readonly Dratavo.Logging.ILogger _logger;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IProjectUpdateService _projectUpdateService;

        private async Task CheckForModpackUpdatesAsync()
        {
            // return if it hasn't been enough time
            if ((DateTime.UtcNow - _lastModpackUpdateCheck).TotalSeconds < ModpackUpdateCheckIntervalSeconds)
            {
                return;
            }

            _logger.Info($"ModPack update interval of {ModpackUpdateCheckInterval.TotalMinutes} minutes has elapsed. Checking for modpack updates...");

            // Set before the check runs, so a failing check still waits a full interval before it
            // runs again.
            _lastModpackUpdateCheck = DateTime.UtcNow;

            var installedModpacks = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>()
                .Where(instance => !instance.IsUserCreated && instance.InstalledModpack is not null)
                .Select(modpack => modpack.InstalledModpack!);

            await _projectUpdateService.CheckForUpdatesAsync(installedModpacks);
        }
    }
}
