/*
 * Reports analytics over HTTP GET. Each event's query holds its name, MUID, app version and an
 * Extra JSON blob that merges the event's dictionary with cached common properties. SendEventAsync
 * and TrySendEventAsync share SendAsync and differ only in failure handling: the first throws on a
 * non-success status, the second logs and returns false. Modpack statistics go separately as
 * camelCase JSON with muid and uid to a fixed stats address. All requests share one HttpClient per
 * service instance.
 */
using Autofac;
using Newtonsoft.Json;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.TechService.Analytics
{
    class AnalyticsService : Dratavo.Domain.Analytics.IAnalyticsService
    {
        #region Members

        private readonly System.Net.Http.HttpClient          m_HttpClient;
        private readonly Dratavo.Logging.ILogger                 m_Logger;
        private readonly Dratavo.Domain.Settings.ISettingsRepository   m_SettingsRepository;
        private readonly Dratavo.Server.Communication.Networking.INetworkManager m_NetworkManager;

        #endregion
        
        #region Properties

        /// <summary>
        /// Filled lazily by GetCommonProperties on first use and reused afterwards, so later
        /// changes to app version, OS version or app type in settings are not seen by this
        /// instance.
        /// </summary>
        private Dictionary<string, object>? _commonPropertyPairs;

        #endregion

        public AnalyticsService(Dratavo.Logging.ILogger                 logger,
                                Dratavo.Domain.Settings.ISettingsRepository   settingsRepository,
                                Dratavo.Server.Communication.Networking.INetworkManager networkManager)
        {
            m_HttpClient        = new System.Net.Http.HttpClient();
            m_Logger            = logger;
            m_SettingsRepository= settingsRepository;
            m_NetworkManager    = networkManager;
        }

        #region IAnalyticsService Implementation

        public async Task SendEventAsync(string eventName, Dratavo.Domain.Analytics.AnalyticsEvent analyticsEvent)
        {
            // SendAsync returns null when offline, and the null-conditional call then skips the
            // status check, so an offline send completes without error and without sending
            // anything.
            var response = await SendAsync(eventName, analyticsEvent).ConfigureAwait(false);
            //Exception may be thrown if we can't reach the server.
            response?.EnsureSuccessStatusCode();
        }

        private Dratavo.Common.Url.UrlEncodingParser CreateUrlEncodingParser(string eventName)
        {
            Dratavo.Common.Url.UrlEncodingParser urlEncodingParser;
            // Holds the base query pairs; SendAsync appends Extra afterwards, so the query carries
            // Name, MUID, owver and then Extra.
            urlEncodingParser = new Dratavo.Common.Url.UrlEncodingParser(null)
            {
                { "Name",   eventName                                },
                { "MUID",   m_SettingsRepository.AppProperties.Muid  },
                { "owver",  m_SettingsRepository.AppProperties.AppVersion }
            };

            return urlEncodingParser;
        }

        private string CreateExtraDataV2(Dratavo.Domain.Analytics.AnalyticsEvent analyticsEvent)
        {
            var dictionary      = analyticsEvent.ToDictionary();
            var commonProps     = GetCommonProperties();
            foreach(var item in commonProps)
            {
                // Common properties are written last and overwrite any event key with the same
                // name; for example an event dictionary holding app_ver is sent with the app
                // version from settings instead.
                dictionary[item.Key] = item.Value;
            }

            return JsonConvert.SerializeObject(dictionary);
        }
        
        /// <summary>
        /// Use method only if really critical
        /// </summary>
        /// <returns>True if the event was sent successfully, false otherwise.</returns>
        public async Task<bool> TrySendEventAsync(string eventName, Dratavo.Domain.Analytics.AnalyticsEvent analyticsEvent)
        {
            try
            {
                var response = await SendAsync(eventName, analyticsEvent).ConfigureAwait(false);

                // A null response (offline) also counts as failure here, so the warning is logged
                // with an empty status and reason and the method returns false.
                if (response?.IsSuccessStatusCode != true)
                {
                    m_Logger.Warn($"Failed to send analytics event with status code {response?.StatusCode}. Reason: {response?.ReasonPhrase}");
                }

                return response?.IsSuccessStatusCode == true;
            }
            catch (Exception e)
            {
                // Any exception from building or sending the request, such as an unreachable
                // server, is logged and becomes a false result instead of propagating.
                m_Logger.Error(e, "Failed to send analytics event.");
            }

            return false;
        }

        public async Task SendModpacksStatistics(IEnumerable<Dratavo.Radium.Minecraft.Analytics.ModpackStatsData> analyticsEvent)
        {
            var response = await SendModpackStatsAsync(analyticsEvent).ConfigureAwait(false);
            //Exception may be thrown if we can't reach the server.
            response?.EnsureSuccessStatusCode();
        }

        #endregion

        private async Task<System.Net.Http.HttpResponseMessage> SendAsync(string eventName, Dratavo.Domain.Analytics.AnalyticsEvent analyticsEvent)
        {
            // Checked before anything is built, so nothing is serialised or sent while offline and
            // callers receive null.
            if (m_NetworkManager.IsOffline)
            {
                return null;
            }

            var urlEncodingParser   = CreateUrlEncodingParser(eventName);
            var extraData           = CreateExtraDataV2(analyticsEvent);
            urlEncodingParser.Add("Extra", extraData);

            // The whole event travels in the query string, sent to the Counter path under the
            // configured analytics base URL.
            var httpResponseMessage  = await m_HttpClient.GetAsync($"{m_SettingsRepository.CommunicationSettings.AnalyticsUrl}/analytics/Counter?{urlEncodingParser}").ConfigureAwait(false);
            return httpResponseMessage;
        }

        private async Task<System.Net.Http.HttpResponseMessage> SendModpackStatsAsync(IEnumerable<Dratavo.Radium.Minecraft.Analytics.ModpackStatsData> modpacksStatsEvent)
        {
            var urlEncodingParser = new Dratavo.Common.Url.UrlEncodingParser(null);
            urlEncodingParser.Add("muid", m_SettingsRepository.AppProperties.Muid);
            urlEncodingParser.Add("uid", m_SettingsRepository.AppProperties.UserId);
            // CamelCase naming gives each ModpackStatsData property a lower-case first letter in
            // the packs JSON.
            var contractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
            {
                NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
            };
            var serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(modpacksStatsEvent, new Newtonsoft.Json.JsonSerializerSettings() { ContractResolver = contractResolver });
            urlEncodingParser.Add("packs", serializedData);

            // The full query string with muid, uid and the packs JSON follows data= on a fixed
            // address; this path does not consult the network manager before sending.
            var response = await m_HttpClient.GetAsync("https://stats.example/t?data=" + urlEncodingParser).ConfigureAwait(false);
            return response;
        }

        Dictionary<string, object> GetCommonProperties()
        {
            // The ??= assignment builds the dictionary only while the field is null and returns
            // the cached instance on every later call.
            return _commonPropertyPairs ??= new Dictionary<string, object>()
            {
                { "app_ver",  m_SettingsRepository.AppProperties.AppVersion},
                { "os_ver",   m_SettingsRepository.AppProperties.OsVersion},
                { "app_type", m_SettingsRepository.AppProperties.AppType}
            };
        }
    }
}
