/*
 * Base type for analytics events, each flattening its own data into a dictionary keyed by field
 * name.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Analytics
{
    public abstract class AnalyticsEvent
    {
        public abstract Dictionary<string, object> ToDictionary();
    }
}
