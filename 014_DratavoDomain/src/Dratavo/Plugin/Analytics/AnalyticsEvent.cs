using Dratavo.Domain.Analytics;
using System.Collections.Generic;

namespace Dratavo.Plugin.Analytics
{
    /// <summary>
    /// Every event supplies its payload as property pairs; the base class adds no fields of its
    /// own.
    /// </summary>
    public abstract class AnalyticsEvent
    {
        public abstract IEnumerable<IAnalyticsPropertyPair> ToPropertyPairs();
    }
}
