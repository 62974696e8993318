/*
 * Holds two service URLs and a key as plain, unvalidated strings.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Global
{
    public class CommunicationSettings
	{
		public string CfCoreUrl { get; set; }

		public string LegendaryKey { get; set; }

		public string AnalyticsUrl { get; set; }
	}
}
