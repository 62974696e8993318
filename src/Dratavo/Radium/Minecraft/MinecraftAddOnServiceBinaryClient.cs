/*
 * Builds the WCF client that the shared base client uses to reach the add-on service over a binary
 * binding, and supplies its token renewal. CreateClient first loads the current user ID and token
 * from ServiceProxy into AuthenticationToken, then creates the client and adds an
 * AuthTokenExtension behavior to its endpoint.
 */
#region

using System;
using System.ServiceModel;
using Dratavo.Radium.Localization.Resources;
using Dratavo.Common.Base;
using Dratavo.MinecraftAddOnService;
using Dratavo.CloudServices.Models;
using Dratavo.Radium.Networking;
using Dratavo.CloudServices.Client;
using Dratavo.Minecraft.Models;
using Dratavo.Radium.Minecraft.MinecraftAddOnService;

#endregion //USINGS

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftAddOnServiceBinaryClient : BaseServiceClient<MinecraftAddOnServiceBinaryClient, IMinecraftAddOnService, MinecraftAddOnServiceClient>
	{
		/// <summary>
		/// Built once per process from the protocol, host and path constants and shared by every
		/// client this class creates.
		/// </summary>
		private static readonly Uri ServiceUri = new Uri(ServiceConstants.Protocol + ServiceConstants.AddonServiceHost + Legacy.Addons);

		protected override MinecraftAddOnServiceClient CreateClient()
		{
			Uri serviceURI = ServiceUri;

			Logger.Debug("Creating binary client using {0}", serviceURI.AbsoluteUri);

			// Runs before the client is built, so AuthenticationToken already holds the current
			// user ID and token when the endpoint gets the AuthTokenExtension behavior.
			AuthenticationToken.Initialize(ServiceProxy.Instance.UserID, ServiceProxy.Instance.Token, null);

			// The nested initializers set no new objects: they reach the existing
			// ChannelFactory.Endpoint.Behaviors collection and call Add on it, keeping the
			// behaviors already there.
			return new MinecraftAddOnServiceClient(BindingHelper.GetBinaryBinding(), new EndpointAddress(serviceURI))
			{
				ChannelFactory =
				                                	{
				                                		Endpoint =
				                                			{
				                                				Behaviors =
				                                					{
				                                						 new AuthTokenExtension()
				                                					}
				                                			}
				                                	}
			};
		}

		/// <summary>
		/// Passes the base class's CurrentToken to ServiceProxy and returns whether it reports the
		/// renewal as successful.
		/// </summary>
		protected override bool RenewToken()
		{
			return ServiceProxy.Instance.RenewToken(CurrentToken);
		}
	}
}
