/*
 * Reports counts of mods by type, for CF mods and local mods, as one analytics event. Its pairs
 * are two array pairs named "local" and "cf", each holding that count's own pairs, which the base
 * event's ToDictionary turns into nested dictionaries.
 */
using System.Collections.Generic;
using Dratavo.Domain.Analytics;
using Dratavo.Plugin.Analytics;

namespace Dratavo.Domain.Analytics.TheSims4
{
    public class Sims4ModsPortfolioEvent : Dratavo.Plugin.Analytics.AnalyticsEvent
    {
        public Sims4ModsTypeCount CFMods { get; set; }
        public Sims4ModsTypeCount LocalMods { get; set; }

        public Sims4ModsPortfolioEvent(Sims4ModsTypeCount cf, Sims4ModsTypeCount local)
        {
            CFMods = cf;
            LocalMods = local;
        }

        /// <summary>
        /// A null count, set through the constructor or a setter, throws here when its pairs are
        /// built.
        /// </summary>
        public override IEnumerable<IAnalyticsPropertyPair> ToPropertyPairs()
        {
            return new List<AnalyticsPropertyArrayPair>{
            new AnalyticsPropertyArrayPair
            {
                Name = "local",
                Value = LocalMods.ToPropertyPairs()
            },
            new AnalyticsPropertyArrayPair
            {
                Name = "cf",
                Value = CFMods.ToPropertyPairs()
            }};
        }
    }
}
