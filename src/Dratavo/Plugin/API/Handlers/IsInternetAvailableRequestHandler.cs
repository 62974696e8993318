/*
 * Reports whether the network manager says it is online. IsOnline is read once and returned
 * through the request's callback as a bool result, and success is true whichever value it holds.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Server.Communication.Networking;

namespace Dratavo.Plugin.API.Handlers
{
    internal class IsInternetAvailableRequestHandler : AsyncApiRequestHandlerBase<IsInternetAvailableRequest>
    {
        private readonly INetworkManager _networkManager;

        public IsInternetAvailableRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            INetworkManager networkManager, 
            IInitializationService initializationService) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _networkManager = networkManager;
        }

        protected override Task HandleRequest(IsInternetAvailableRequest request, CancellationToken cancellationToken)
        {
            var callbackResult = new CallbackResult<bool>(success: true)
            {
                data = _networkManager.IsOnline
            };
            request.Callback(callbackResult);

            // The check is synchronous, so an already completed Task is returned.
            return Task.CompletedTask;
        }
    }
}
