/*
 * Applies new client session info. The request's JSON is parsed into a UserClientInfo, mapped to
 * the domain settings type and pushed into GarreVikWrapper. Addon sync is then either run or its
 * state cleared, depending on whether the info carries a token. A parse error is reported through
 * the callback and stops the flow before any state changes.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Sync;
using FenlaLia.Contract;
using FenlaLia.Contract.Settings.Global;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests.ModSync;
using Dratavo.Plugin.App;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.ModSync
{
    internal class UpdateClientSessionInfoRequestHandler : AsyncApiRequestHandlerBase<UpdateClientSessionInfoRequest>
    {
        private readonly GarreVikWrapper _garreVikWrapper;
        private readonly IAddonSyncAppService _addonSyncAppService;
        private readonly IModelMapper _modelMapper;
        public UpdateClientSessionInfoRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, GarreVikWrapper garreVikWrapper, IAddonSyncAppService addonSyncAppService, IModelMapper modelMapper)
            : base(requestExecutor, initializationService, true)
        {
            _garreVikWrapper = garreVikWrapper;
            _addonSyncAppService = addonSyncAppService;
            _modelMapper = modelMapper;
        }

        protected override async Task HandleRequest(UpdateClientSessionInfoRequest request, CancellationToken cancellationToken)
        {
            UserClientInfo clientInfo = null;
            try
            {
                clientInfo = UserClientInfo.FromJson(request.ClientInfo);
            }
            catch (System.Exception e)
            {
                request.Callback(new CallbackResult(false, e.Message));
                return;
            }

            // This runs before the token check, so the wrapper receives the new info whether sync
            // then runs or its state is cleared.
            _garreVikWrapper.UpdateClientSessionInfo(_modelMapper.Map<Dratavo.Domain.Settings.Global.UserClientInfo>(clientInfo));


            // No token, clean up any sync state
            if (!string.IsNullOrEmpty(clientInfo?.Token))
            {
                await _addonSyncAppService.PerformSyncAsync();
            }
            else
            {
                _addonSyncAppService.CleanSyncState();
            }

            request.Callback(new CallbackResult(true));
        }
    }
}
