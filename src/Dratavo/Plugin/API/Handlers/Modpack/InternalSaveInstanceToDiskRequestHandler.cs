/*
 * Handles a request to save instance state to disk. The service's save takes no arguments, so the
 * only part of the request this handler reads is its callback. The save is awaited before success
 * is reported.
 */
using System;

using FenlaLia.Contract;
using Dratavo.Domain;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class InternalSaveInstanceToDiskRequestHandler : AsyncApiRequestHandlerBase<InternalSaveInstanceToDiskRequest>
    {
        const bool IsLongRunningRequest = true;
        private readonly IModpackInstanceService _modpackInstanceService;

        public InternalSaveInstanceToDiskRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService) : base(requestExecutor, initializationService, IsLongRunningRequest)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async System.Threading.Tasks.Task HandleRequest(InternalSaveInstanceToDiskRequest request, System.Threading.CancellationToken cancellationToken)
        {
            await _modpackInstanceService.InternalSaveInstanceToDiskAsync();
            // If the awaited save throws, this line is never reached, so no callback is sent from
            // this method.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
