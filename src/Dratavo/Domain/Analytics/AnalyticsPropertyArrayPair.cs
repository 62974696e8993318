/*
 * A named analytics property whose value is a nested list of further property pairs, so payloads
 * can be tree-shaped.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Analytics
{
    public class AnalyticsPropertyArrayPair : IAnalyticsPropertyPair
    {
        public string Name { get; set; }
        public IEnumerable<IAnalyticsPropertyPair> Value { get; set; }
    }
}
