/*
 * Builds the WCF client the generic base class uses to reach the add-on service at a fixed HTTPS
 * host and port. Each creation seeds the authentication token from the shared service proxy, uses
 * a binary binding and adds a token behavior. Renewal and shutdown both delegate to shared state.
 */
using System;
using System.ServiceModel;

using Dratavo.CloudServices.Client;
using Dratavo.CloudServices.Models;
using Dratavo.Common.Base;
using Dratavo.Radium.AddOnService;

namespace Dratavo.Radium.Networking
{
	public class AddOnServiceClient :
		BaseServiceClient<AddOnServiceClient, IAddOnService, Dratavo.Radium.AddOnService.AddOnServiceClient>
	{
		static readonly Uri AddOnServiceUri = new Uri ("https://" + ServiceConstants.AddonServiceHost + ":4432/AddOnService.svc");

		protected override Dratavo.Radium.AddOnService.AddOnServiceClient CreateClient ()
		{
			Logger.Debug ("Connecting to Add-On Service at " + AddOnServiceUri.AbsoluteUri);

			AuthenticationToken.Initialize (ServiceProxy.Instance.UserID, ServiceProxy.Instance.Token);

			var binding = BindingHelper.GetBinaryBinding ();

			var returnedClient = new Dratavo.Radium.AddOnService.AddOnServiceClient (binding, new EndpointAddress (AddOnServiceUri));
			// WCF applies endpoint behaviors when the channel factory opens, so this behavior is
			// added before the client is returned and used.
			returnedClient.ChannelFactory.Endpoint.Behaviors.Add (new AuthTokenExtension ());

			return returnedClient;
		}

		/// <summary>
		/// Renews the base class's current token through the shared proxy and passes on its success
		/// flag.
		/// </summary>
		protected override bool RenewToken ()
		{
			return ServiceProxy.Instance.RenewToken (CurrentToken);
		}

		/// <summary>
		/// Closes the shared instance held by the base class.
		/// </summary>
		public static void Shutdown ()
		{
			Instance.Close ();
		}
	}
}
