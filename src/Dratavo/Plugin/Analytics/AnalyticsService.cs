/*
 * Sends usage analytics as HTTP GET requests whose query strings carry the data. Events go through
 * SendAsync to the configured analytics URL, with the event's own property pairs and a cached set
 * of common app properties serialized together as JSON in an Extra parameter. Modpack statistics
 * go through SendModpackStatsAsync to a fixed stats endpoint as camel-cased JSON. SendEventAsync
 * and SendModpacksStatistics throw on a non-success status, while TrySendEventAsync logs the
 * failure and returns false.
 */
using Dratavo.Common.Url;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Analytics;
using Dratavo.Server.Communication.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Analytics
{
	public class AnalyticsService : IAnalyticsService
	{
		private readonly HttpClient _httpClient;
		private readonly ILogger _logger;
		private readonly ISettingsRepository _settingsRepository;
		private readonly INetworkManager _networkManager;

		/// <summary>
		/// Null until the first event is sent; GetCommonProperties fills it once, and every later
		/// event reuses the same list.
		/// </summary>
		private IEnumerable<IAnalyticsPropertyPair> _commonPropertyPairs;

		public AnalyticsService(ILogger logger, ISettingsRepository settingsRepository, INetworkManager networkManager)
		{
			_httpClient = new HttpClient();
			_logger = logger;
			_settingsRepository = settingsRepository;
			_networkManager = networkManager;
		}

		/// <summary>
		/// When offline, SendAsync returns null and the null-conditional call skips the status
		/// check, so the method completes quietly with nothing sent.
		/// </summary>
		public async Task SendEventAsync(string eventName, AnalyticsEvent analyticsEvent)
		{
			var response = await SendAsync(eventName, analyticsEvent);
			response?.EnsureSuccessStatusCode();
		}
		public async Task<bool> TrySendEventAsync(string eventName, AnalyticsEvent analyticsEvent)
		{
			try
			{
				var response = await SendAsync(eventName, analyticsEvent);

				// A null response, as when offline, also counts as failure: the warning is logged
				// with an empty status and reason, and false is returned.
				if (response?.IsSuccessStatusCode != true)
				{
					_logger.Warn($"Failed to send analytics event with status code {response?.StatusCode}. Reason: {response?.ReasonPhrase}");
				}

				return response?.IsSuccessStatusCode == true;
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "Failed to send analytics event.");
			}

			return false;
		}

		public async Task SendModpacksStatistics(IEnumerable<ModpackStatsData> analyticsEvent)
		{
			var response = await SendModpackStatsAsync(analyticsEvent);
			response?.EnsureSuccessStatusCode();
		}

		async Task<HttpResponseMessage> SendAsync(string eventName, AnalyticsEvent analyticsEvent)
		{
			if (_networkManager.IsOffline)
			{
				return null;
			}

			var urlParser = new UrlEncodingParser
			{
				{"Name", eventName},
				{"MUID", _settingsRepository.AppProperties.Muid},
				{"owver", _settingsRepository.AppProperties.AppVersion}
			};

			var propertyPairs = analyticsEvent.ToPropertyPairs();
			var commonProperties = GetCommonProperties();
			// The event's pairs come first, followed by app_ver, os_ver and app_type, all in one
			// JSON array.
			var extra = JsonConvert.SerializeObject(propertyPairs.Concat(commonProperties));

			urlParser.Add("Extra", extra);

			return await _httpClient.GetAsync($"{_settingsRepository.CommunicationSettings.AnalyticsUrl}/analytics/Counter?{urlParser}" );
		}

		async Task<HttpResponseMessage?> SendModpackStatsAsync(IEnumerable<ModpackStatsData> modpacksStatsEvent)
		{
			var urlParser = new UrlEncodingParser();
			urlParser.Add("muid", _settingsRepository.AppProperties.Muid);
			urlParser.Add("uid", _settingsRepository.AppProperties.UserId);

			// Camel-case naming writes property names with a lowercase first letter, so a property
			// named Name is serialized as name.
			var defaultContractResolver = new DefaultContractResolver() {
				NamingStrategy = new CamelCaseNamingStrategy()
			};
			var json = JsonConvert.SerializeObject(modpacksStatsEvent, new JsonSerializerSettings{ ContractResolver = defaultContractResolver, });

			urlParser.Add("packs", json);

			return await _httpClient.GetAsync($"https://stats.example/t?data={urlParser}");
		}

		IEnumerable<IAnalyticsPropertyPair> GetCommonProperties()
		{
			// App version, OS version and app type are read from settings only on this first call,
			// so later settings changes do not reach events.
			if (_commonPropertyPairs == null)
				_commonPropertyPairs = new List<AnalyticsPropertyStringPair>
				{
					new AnalyticsPropertyStringPair
					{
						Name = "app_ver",
						Value = _settingsRepository.AppProperties.AppVersion
					},
					new AnalyticsPropertyStringPair
					{
						Name = "os_ver",
						Value = _settingsRepository.AppProperties.OsVersion
					},
					new AnalyticsPropertyStringPair
					{
						Name = "app_type",
						Value = _settingsRepository.AppProperties.AppType
					}
				};

			return _commonPropertyPairs;
		}
	}
}
