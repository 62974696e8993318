/*
 * Supplies shared settings for outgoing HTTP requests and builds web clients that use them. The
 * proxy comes from the system settings and carries the default credentials, and the user agent
 * combines a fixed version with the OS version. Both are created on first read, cached in static
 * fields and reused afterwards.
 */
using System;
using System.Net;
using Dratavo.Common.Extensions;

namespace Dratavo.Server.Communication.Networking
{
    public static class HttpHelper
    {
        private static IWebProxy _proxy;
        private static string    _userAgent;

        /// <summary>
        /// Gets the web proxy used for network requests.
        /// </summary>
        public static IWebProxy Proxy
        {
            get
            {
                if (_proxy == null)
                {
                    // The system proxy is fetched only once and then shared by every later client.
                    _proxy = WebRequest.GetSystemWebProxy();

                    _proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                return _proxy;
            }
        }

        /// <summary>
        /// Gets the user agent used for network requests.
        /// </summary>
        public static string UserAgent
        {
            get
            {
                if (_userAgent == null)
                {
                    // Create a dummy user agent
                    var assembly = new Version("999.999.999.999");
                    _userAgent = "FenlaLia/{0}.{1} ({2}) FenlaLia/{3}.{4}.{5}.{6}".FormatWith(
                        assembly.Major, assembly.Minor,
                        System.Environment.OSVersion.VersionString,
                        assembly.Major, assembly.Minor, assembly.Build, assembly.Revision);
                }
                return _userAgent;
            }
        }

        /// <summary>
        /// Each call returns a new client that the caller owns, using the cached proxy and user
        /// agent and the given timeout.
        /// </summary>
        public static WebClientWithTimeout GetWebClient(int timeoutInSeconds)
        {
            var webClient = new WebClientWithTimeout(timeoutInSeconds, UserAgent);
            webClient.Proxy = Proxy;
            webClient.UseDefaultCredentials = true;
            return webClient;
        }
    }
}
