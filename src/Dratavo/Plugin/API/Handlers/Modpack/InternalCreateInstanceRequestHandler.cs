/*
 * Creates a game instance from JSON arguments that describe a project file. Name, game and project
 * ids, file id, game version and version type, author, manifest image and a temporary folder path
 * are parsed from Args. They are passed to the modpack instance service, and its
 * InternalCreateInstanceResult is returned through the callback.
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
    internal class InternalCreateInstanceRequestHandler : AsyncApiRequestHandlerBase<InternalCreateInstanceRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public InternalCreateInstanceRequestHandler(IExclusiveRequestExecutor requestExecutor, IModpackInstanceService modpackInstanceService, IInitializationService initializationService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(InternalCreateInstanceRequest request, CancellationToken cancellationToken)
        {
            var args = InternalCreateInstanceArgs.FromJson(request.Args);
            // The arguments are passed positionally, so their order here has to match the order of
            // the service method's parameters.
            var result = await _modpackInstanceService.InternalCreateInstanceAsync(
                args.Name,
                args.GameId,
                args.ProjectId,
                args.FileId,
                args.GameVersion,
                args.GameVersionTypeId,
                args.Author,
                args.ManifestImage,
                args.TempFolderPath);

            request.Callback(new CallbackResult<InternalCreateInstanceResult>(result));
        }
    }
}
