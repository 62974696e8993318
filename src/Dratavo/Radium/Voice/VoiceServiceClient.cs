namespace Dratavo.Radium.Voice
{
    using Dratavo.CloudServices.Client;
    using Dratavo.CloudServices.Client.Endpoints;
    using Dratavo.CloudServices.Models;
    using NorsaRex.Core.NorsaRexService;
    using System;
    using Dratavo.Radium.Networking;

    /// <summary>
    /// A <see cref="BaseServiceClient{TClientType, TInterface, TClientImplementation}"/> for interacting with the NorsaRexService.
    /// </summary>
    public class VoiceServiceClient : BaseServiceClient<VoiceServiceClient, INorsaRexService, NorsaRexServiceClient>
    {
        /// <summary>
        /// Implement this to create the client, with the correct endpoint and behaviors.
        /// </summary>
        protected override NorsaRexServiceClient CreateClient()
        {
            // Fails fast before any channel is built, since the auth behavior below needs a user
            // ID and token to send.
            if (string.IsNullOrEmpty(ServiceProxy.Instance.Token))
            {
                throw new InvalidOperationException("User is not logged in.");
            }

            var endpoint = VoiceEndpoints.NorsaRexServiceEndpoint;
            Logger.Info("Creating NorsaRexServiceClient for address " + endpoint);
            
            // Initialize our current token with the one currently assigned, in case it changes during execution
            CurrentToken = ServiceProxy.Instance.Token;
            // Uses the live token rather than CurrentToken; both hold the same value at this point
            // because they are read back to back.
            AuthenticationToken.Initialize(ServiceProxy.Instance.UserID, ServiceProxy.Instance.Token);
            
            var client = new NorsaRexServiceClient(BindingHelper.GetBasicHttpBinding(), new System.ServiceModel.EndpointAddress(endpoint));
            // Added before the client is returned and opened, so every call on this client carries
            // the auth token behavior.
            client.ChannelFactory.Endpoint.Behaviors.Add(new AuthTokenExtension());
            return client;
        }

        /// <summary>
        /// Renews the current token.
        /// May throw exceptions if the token was unable to be renewed.
        /// </summary>
        protected override bool RenewToken()
        {
            // Renews the token this client was created with, not whatever ServiceProxy holds now,
            // so a later login does not change which token is renewed.
            return ServiceProxy.Instance.RenewToken(CurrentToken);
        }
    }
}
