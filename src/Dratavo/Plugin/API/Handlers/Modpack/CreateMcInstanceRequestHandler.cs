/*
 * Creates a Minecraft instance from JSON arguments. The request's Args are parsed into
 * CreateMcInstanceArgs and their fields are passed to the modpack instance service. The service's
 * CreateMcInstanceResult is then returned through the callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class CreateMcInstanceRequestHandler : AsyncApiRequestHandlerBase<CreateMcInstanceRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public CreateMcInstanceRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(CreateMcInstanceRequest request, CancellationToken cancellationToken)
        {
            var args = CreateMcInstanceArgs.FromJson(request.Args);
            var result = await _modpackInstanceService.InternalCreateMcInstanceAsync(
                args.Name,
                args.InstallPath,
                args.McVersion,
                args.ProjectId,
                args.ProfileImagePath,
                args.Manifest?.ToString());

            // The callback is sent only after the awaited create call completes, and it carries
            // the service's result object.
            request.Callback(new CallbackResult<CreateMcInstanceResult>(result));
        }
    }
}
