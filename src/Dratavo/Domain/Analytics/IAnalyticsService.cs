/*
 * Sends analytics events by name. TrySendEventAsync reports success as a bool, and modpack
 * statistics go out as a batch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Radium.Minecraft.Analytics;

namespace Dratavo.Domain.Analytics
{
    public interface IAnalyticsService
    {
        Task SendEventAsync(string eventName, AnalyticsEvent analyticsEvent);
        Task<bool> TrySendEventAsync(string eventName, AnalyticsEvent analyticsEvent);
        Task SendModpacksStatistics(IEnumerable<ModpackStatsData> modpackStatsEvent);
    }
}
