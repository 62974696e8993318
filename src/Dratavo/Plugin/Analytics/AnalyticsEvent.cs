using Dratavo.Domain.Analytics;
using System.Collections.Generic;

namespace Dratavo.Plugin.Analytics
{
    /// <summary>
    /// Every event supplies its payload as property pairs; the base class adds no fields of its
    /// own.
    /// </summary>
    public abstract class AnalyticsEvent : Dratavo.Domain.Analytics.AnalyticsEvent
    {
        public abstract IEnumerable<IAnalyticsPropertyPair> ToPropertyPairs();

        /// <summary>
        /// The pairs as the domain's payload, so these events go through the same analytics service:
        /// a string pair gives its value, an array pair a nested payload of its own pairs.
        /// </summary>
        public override Dictionary<string, object> ToDictionary() => ToDictionary(ToPropertyPairs());

        private static Dictionary<string, object> ToDictionary(IEnumerable<IAnalyticsPropertyPair> pairs)
        {
            var result = new Dictionary<string, object>();
            foreach (var pair in pairs)
            {
                result[pair.Name] = pair is AnalyticsPropertyArrayPair array ? ToDictionary(array.Value) : (object)(pair as AnalyticsPropertyStringPair)?.Value;
            }
            return result;
        }
    }
}
