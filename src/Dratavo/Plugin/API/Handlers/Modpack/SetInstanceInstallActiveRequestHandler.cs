/*
 * Sets or clears an instance's install-active flag. The instance id and the Active boolean are
 * parsed from the JSON args and passed to the modpack instance service. Success is reported once
 * that call completes.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading.Tasks;
using System.Threading;


namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class SetInstanceInstallActiveRequestHandler : AsyncApiRequestHandlerBase<SetInstanceInstallActiveRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public SetInstanceInstallActiveRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(SetInstanceInstallActiveRequest request, CancellationToken cancellationToken)
        {
            SetInstanceInstallActiveArgs args = SetInstanceInstallActiveArgs.FromJson(request.Args);

            // The same call covers both directions, and false is forwarded just like true.
            await _modpackInstanceService.InternalSetInstanceInstallActiveAsync(args.InstanceId, args.Active);

            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
