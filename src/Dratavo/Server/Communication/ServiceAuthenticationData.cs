/*
 * Authentication data returned by the provider. RefreshSession uses only Token, which replaces the
 * shared bearer token.
 */
using Dratavo.Server.Communication.Networking;
using Newtonsoft.Json;
using System.Net.Http;

namespace Dratavo.Server.Communication
{
    public class ServiceAuthenticationData
    {
        public string Login { get; set; }

        public string DisplayName { get; set; }

        public string Token { get; set; }
    }
}
