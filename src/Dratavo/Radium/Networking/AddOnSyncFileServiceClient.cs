/*
 * Wraps the WCF proxy for the add-on sync file service. CreateClient builds a proxy over a binary
 * binding to a fixed net.tcp endpoint, with the current user's credentials attached. RenewToken
 * hands token renewal to ServiceProxy, and Shutdown closes the shared instance.
 */
using System;
using System.ServiceModel;
using Dratavo.CloudServices.Client;
using Dratavo.CloudServices.Models;
using Dratavo.Radium.AddOnSyncFileService;
using SyncFileServiceClient = Dratavo.Radium.AddOnSyncFileService.AddOnSyncFileServiceClient;

namespace Dratavo.Radium.Networking
{
	public class AddOnSyncFileServiceClient : BaseServiceClient<AddOnSyncFileServiceClient, IAddOnSyncFileService, SyncFileServiceClient>
    {
        /// <summary>
        /// The address is built once, when the type initializes. The scheme is added here because
        /// AddonServiceHost is joined as a bare host.
        /// </summary>
        private static readonly Uri m_AddonSyncServiceUri = new Uri("net.tcp://" + ServiceConstants.AddonServiceHost + "/AddOnSyncFileServiceContract.svc");
		protected override SyncFileServiceClient CreateClient()
		{
			var endpoint = m_AddonSyncServiceUri;
			Logger.Debug("CreateClient - Endpoint:" + endpoint.AbsoluteUri);
			// The current user ID and token are read again each time a client is made, so a
			// rebuilt proxy carries the latest credentials.
			AuthenticationToken.Initialize(ServiceProxy.Instance.UserID, ServiceProxy.Instance.Token);
			var binding = BindingHelper.GetBinaryBinding();

			var client = new SyncFileServiceClient(binding, new EndpointAddress(endpoint));
			// The behavior is added before the proxy is returned, so it is in place before any
			// call goes out.
			client.ChannelFactory.Endpoint.Behaviors.Add(new AuthTokenExtension());

			return client;
		}


        protected override bool RenewToken()
        {
            // Passes the token this client currently holds, so ServiceProxy can renew that
            // specific token.
            return ServiceProxy.Instance.RenewToken(CurrentToken);
        }

        public static void Shutdown()
        {
            Instance.Close();
        }
    }
}
