/*
 * Supplies fixed authentication data to the services: one object with empty display name and login
 * and the given token (empty when null), returned on every call.
 */
using Dratavo.Server.Communication;

namespace Dratavo.Plugin.App
{
    internal class RadiumServiceAuthenticationDataProvider : IServicesAuthenticationDataProvider
    {
        private readonly ServiceAuthenticationData _data;

        public RadiumServiceAuthenticationDataProvider(string token = null)
        {
            _data = new ServiceAuthenticationData
            {
                DisplayName = "",
                Login = "",
                Token = token ?? ""
            };
        }

        public ServiceAuthenticationData GetAuthenticationData()
        {
            return _data;
        }
    }
}
