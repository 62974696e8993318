using Dratavo.Domain.Settings;
using Dratavo.Plugin.Analytics;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.PeriodicTasks
{
    partial class MinecraftPeriodicTasks
    {
        private DateTime? _lastModpacksStatsSent;

        private readonly ISettingsRepository _settingsRepository;
        private readonly IModpackStatsService _modpackStatsService;

        /// <summary>
        /// Sends at most once per UTC calendar day, using the later of the stored setting and the
        /// in-memory timestamp.
        /// </summary>
        private async Task SendModpackStats()
        {
            // User has opted out of sharing
            if (_settingsRepository.SendModpackStats == false)
            {
                return;
            }

            // Get the last time an event was sent
            var dateSettings = _settingsRepository.LastModpackStatsEventDate;

            // If we have in memory a timestamp that is not older than dateSettings, we
            // avoid hitting settings and use our in memory timestamp
            if (_lastModpacksStatsSent.HasValue && !(_lastModpacksStatsSent < dateSettings))
            {
                dateSettings = _lastModpacksStatsSent;
            }

            // Written even when nothing is sent, so later calls keep comparing against the newest
            // known date.
            _lastModpacksStatsSent = dateSettings;

            // If we have a date, make sure it's at least a day since we last sent
            if (!DidADayPass(_lastModpacksStatsSent))
            {
                return;
            }

            _logger.Info($"Sending ModPack stats Last time was at {_lastModpacksStatsSent}.");

            var installedModpacks = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>()
                .Where(instance => !instance.IsUserCreated && instance.InstalledModpack is not null);

            // Only sends event if there's at least 1 modpack installed
            if (installedModpacks.Any())
            {
                await _modpackStatsService.SendModpackStatsEventAsync(installedModpacks);
            }

            // In memory keep track of when we last sent an event
            _lastModpacksStatsSent = DateTime.UtcNow;
        }

        /// <summary>
        /// Compares calendar dates, not elapsed hours: a send at 23:59 UTC allows another at 00:00
        /// UTC.
        /// </summary>
        private bool DidADayPass(DateTime? date)
        {
            // If has no date, just send
            if (date == null)
            {
                return true;
            }

            // Only allow sending once per day
            return DateTime.UtcNow.Date > date.Value.ToUniversalTime().Date;
        }
    }
}
