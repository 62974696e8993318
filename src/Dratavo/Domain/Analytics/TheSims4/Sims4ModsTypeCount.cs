/*
 * Holds counts of Sims 4 mod files by kind: tray items, packages and scripts. It converts them
 * into analytics string pairs, one per kind, keyed by the SimsModType constants.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Analytics.TheSims4
{
    public class Sims4ModsTypeCount
    {
        public int TrayItem { get; set; } = 0;

        public int Package { get; set; } = 0;

        public int Script { get; set; } = 0;

        public Sims4ModsTypeCount(int trayItem, int package, int script)
        {
            TrayItem = trayItem;
            Package = package;
            Script = script;
        }

        /// <summary>
        /// Emits the pairs in the order package, script, tray. Each count becomes its decimal
        /// string, so 3 packages yields Name "package" with Value "3".
        /// </summary>
        public IEnumerable<IAnalyticsPropertyPair> ToPropertyPairs()
        {
            return new List<AnalyticsPropertyStringPair>
            {
                new AnalyticsPropertyStringPair(){Name = SimsModType.Package, Value = Package.ToString()},
                new AnalyticsPropertyStringPair(){Name = SimsModType.TS4Script, Value = Script.ToString()},
                new AnalyticsPropertyStringPair(){Name = SimsModType.Tray, Value = TrayItem.ToString()},
            };
        }
    }

    public static class SimsModType
    {
        public const string Tray = "tray";
        public const string Package = "package";
        public const string TS4Script = "script";
    }
}
