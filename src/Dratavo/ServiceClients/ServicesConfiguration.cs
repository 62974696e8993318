using System;
using System.Net;

namespace Dratavo.ServiceClients
{
    /// <summary>
    /// Request settings shared by the service clients, and the static hooks for logging and for
    /// refreshing the authentication data.
    /// </summary>
    public class ServicesConfiguration
    {
        public static IServicesLogProvider LogProvider;

        public static IServicesAuthenticationDataProvider AuthenticationDataProvider;

        public string UserAgent;

        public string ContentType = "application/json";

        public int TimeoutSeconds = 30;

        public DecompressionMethods Compression = DecompressionMethods.GZip;

        public bool DisableProxyDetection = true;

        /// <summary>
        /// Copies the provider's token and user id into ServiceAuthentication; no provider or a null
        /// result keeps the current values.
        /// </summary>
        public static void RefreshSession()
        {
            var data = AuthenticationDataProvider?.GetAuthenticationData();
            if (data != null)
            {
                ServiceAuthentication.Token = data.Token;
                ServiceAuthentication.UserId = data.UserId;
            }
        }

        public static void LogWarning(Exception ex, string message = null)
        {
            LogProvider?.Warn(ex, message);
        }
    }

    /// <summary>
    /// Authentication data handed out by IServicesAuthenticationDataProvider.
    /// </summary>
    public class ServiceAuthenticationData
    {
        public string Token { get; set; }

        public string UserId { get; set; }
    }

    /// <summary>
    /// Service addresses held by BaseServices.Urls; no client reads one yet.
    /// </summary>
    public class ServiceUrls
    {
    }
}
