/*
 * Endpoint and key strings with private setters that no code in this class assigns.
 */
namespace Dratavo.Domain.Settings.Global
{
    public class CommunicationSettings
    {
        public string CfCoreUrl { get; private set; }
        public string LegendaryKey { get; private set; }
        public string AnalyticsUrl { get; private set; }
    }
}
