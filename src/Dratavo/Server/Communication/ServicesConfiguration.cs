/*
 * Holds the settings shared by the service clients, plus the static hooks they call. Instance
 * fields take their values from the constructor arguments and fall back to the static defaults
 * when an argument is null, so changing a default affects only configurations built afterwards.
 * RefreshSession pulls fresh data from the authentication provider to update the shared bearer
 * token. The logging helpers forward to the log provider and do nothing when none is set.
 */
using System;
using System.Net;
using System.Net.Security;

namespace Dratavo.Server.Communication
{
    public class ServicesConfiguration
    {
        public static bool DefaultDisableProxyDetection = true;

        public static string DefaultContentType = "application/json";

        public static int DefaultTimeoutSeconds = 30;

        public static DecompressionMethods DefaultCompression = DecompressionMethods.GZip;

        public static IServicesLogProvider LogProvider = null;

        public static IServicesAuthenticationDataProvider AuthenticationDataProvider = null;

        public bool DisableProxyDetection;

        public readonly string ContentType;

        public readonly int TimeoutSeconds;

        public readonly DecompressionMethods Compression;

        public Type CustomHttpHandler;

        public ServicesConfiguration(int? timeoutSeconds = null, string contentType = null, bool? disableProxyDetection = null, DecompressionMethods? compression=null)
        {
            // For example, new ServicesConfiguration(timeoutSeconds: 10) gives a 10 second timeout
            // and takes JSON, disabled proxy detection and GZip from the defaults.
            this.TimeoutSeconds = timeoutSeconds ?? DefaultTimeoutSeconds;
            this.ContentType = contentType ?? DefaultContentType;
            this.DisableProxyDetection = disableProxyDetection ?? DefaultDisableProxyDetection;
            this.Compression = compression ?? DefaultCompression;
        }

        /// <summary>
        /// Uses the platform's default ssl certificate validation for system wide http requests to the service
        /// </summary>
        public static void DisableCertificateValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback = null;
        }

        public static void RefreshSession()
        {
            var freshAuthData = AuthenticationDataProvider.GetAuthenticationData();

            // When the provider returns null, the current token is kept.
            if (freshAuthData != null)
            {
                ServiceAuthentication.Token = freshAuthData.Token;
            }
        }

        public static void LogInfo(string message)
        {
            LogProvider?.Info(message);
        }

        public static void LogError(Exception ex, string message = null)
        {
            if (LogProvider != null)
            {
                // An AggregateException is logged once per inner exception, each with the same
                // message, so two inner failures give two entries and the wrapper itself is not
                // logged.
                if (ex is AggregateException aggregateEx)
                {
                    foreach(Exception innerEx in aggregateEx.InnerExceptions)
                    {
                        LogProvider.Error(innerEx, message);
                    }
                }
                else
                {
                    LogProvider.Error(ex, message);
                }
            }
        }

        public static void LogWarning(Exception ex, string message = null)
        {
            if (LogProvider != null)
            {
                // Uses the same unwrapping as LogError, at warning level.
                if (ex is AggregateException aggregateEx)
                {
                    foreach(Exception innerEx in aggregateEx.InnerExceptions)
                    {
                        LogProvider.Warn(innerEx, message);
                    }
                }
                else
                {
                    LogProvider.Warn(ex, message);
                }
            }
        }

        public static void LogWarning(string message)
        {
            if (LogProvider != null)
            {
                LogProvider.Warn(message);
            }
        }

        public static void SetLogProvider(IServicesLogProvider provider)
        {
            // Only the first provider set here takes effect and later calls are ignored, although
            // assigning the public field directly still replaces it.
            if (LogProvider == null)
            {
                LogProvider = provider;
            }
        }
    }
}
