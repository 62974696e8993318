/*
 * Builds one ModpackStatsData record per game instance from its modpack project ID, play count and
 * last-played time, then sends the whole list to the analytics service in a single call. A failed
 * send is caught and logged, so it does not reach the caller. The list is built outside the try,
 * so errors while reading the instances still propagate.
 */
using Dratavo.Domain.Analytics;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Analytics
{
    internal class ModpackStatsService : IModpackStatsService
    {
        private IAnalyticsService _analyticsService;
        private ILogger _logger;

        public ModpackStatsService(ILogger logger, IAnalyticsService analyticsService)
        {
            _logger = logger;
            _analyticsService = analyticsService;
        }

        public async Task SendModpackStatsEventAsync(IEnumerable<Radium.Minecraft.MinecraftGameInstance> modpacks)
        {
            var data = new List<ModpackStatsData>();

            // An empty sequence produces an empty list, which is still sent.
            foreach (var modpack in modpacks)
            {
                data.Add(new ModpackStatsData(modpack.ModpackProjectID, modpack.PlayedCount, modpack.LastPlayed));
            }

            try
            {
                await _analyticsService.SendModpacksStatistics(data);
            }
            catch (Exception e)
            {
                // Logging instead of rethrowing makes the stats send best-effort; the caller's
                // await completes normally after a send failure.
                _logger.Error("Failed to send Modpacks Statistics", e);
            }
        }
    }
}
