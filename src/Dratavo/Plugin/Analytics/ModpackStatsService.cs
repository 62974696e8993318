/*
 * Builds one ModpackStatsData per instance, holding its modpack project id, play count and last
 * played time. The whole list is then sent to the analytics service in a single call. A failed
 * send is logged and swallowed, so the caller never sees it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Domain.Analytics;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Analytics;
using Dratavo.Games.Minecraft;
using Dratavo.Common.IO;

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

        public async Task SendModpackStatsEventAsync(IEnumerable<MinecraftGameInstance> modpacks)
        {
            var statsData = new List<ModpackStatsData>();

            // Only the send is guarded. An exception while building the list, such as a null
            // sequence in foreach, propagates to the caller.
            foreach (var modpack in modpacks)
            {
                statsData.Add(new ModpackStatsData(modpack.ModpackProjectID, modpack.PlayedCount, modpack.LastPlayed));
            }

            try
            {
                await _analyticsService.SendModpacksStatistics(statsData);
            }
            catch(Exception e)
            {
                _logger.Error("Failed to send Modpacks Statistics", e);
            }
        }
    }
}
