/*
 * A named analytics property holding one string value, the leaf form of a property pair.
 */
namespace Dratavo.Domain.Analytics
{
    public class AnalyticsPropertyStringPair : IAnalyticsPropertyPair
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
