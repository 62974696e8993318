/*
 * Builds the WCF proxy for the main client service. It uses the same binary binding, the same
 * token setup and the same auth behavior as the add-on sync client, but a different endpoint.
 */
using System;
using System.ServiceModel;
using Dratavo.CloudServices.Client;
using Dratavo.CloudServices.Models;
using Dratavo.Radium.RadiumService;

namespace Dratavo.Radium.Networking
{
    public class RadiumServiceClient : BaseServiceClient<RadiumServiceClient, CClientService, CClientServiceClient>
    {
        /// <summary>
        /// SecureServiceHost is used as a full base address that already carries its own scheme, so
        /// only the path is appended.
        /// </summary>
        private static readonly Uri m_RadiumServiceUri = new Uri(ServiceConstants.SecureServiceHost + "/CClientService.svc");

        protected override CClientServiceClient CreateClient()
        {
            var endpoint = m_RadiumServiceUri;
            Logger.Debug("CreateClient - Endpoint:" + endpoint.AbsoluteUri);
            AuthenticationToken.Initialize(ServiceProxy.Instance.UserID, ServiceProxy.Instance.Token);
            var binding = BindingHelper.GetBinaryBinding();

            var client = new CClientServiceClient(binding, new EndpointAddress(endpoint));
            client.ChannelFactory.Endpoint.Behaviors.Add(new AuthTokenExtension());

            return client;
        }
    }
}
