/*
 * Answers a request for a modpack export tree. It asks the export service for the tree of the
 * given game id and id, maps the result to an ExportModpackItemModel and returns it in the data
 * field of a successful callback result.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API;
using Dratavo.Plugin.API.Handlers;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class GetModpackExportTreeRequestHandler : AsyncApiRequestHandlerBase<GetModpackExportTreeRequest>
    {
        private readonly IModelMapper _modelMapper;

        private readonly IModpacksExportService _modpacksExportService;

        public GetModpackExportTreeRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService,
            IModpacksExportService modpacksExportService, IModelMapper modelMapper) : base(requestExecutor, initializationService, true)
        {
            _modelMapper = modelMapper;

            _modpacksExportService = modpacksExportService;
        }

        protected override async Task HandleRequest(GetModpackExportTreeRequest request,
            CancellationToken cancellationToken)
        {
            var response = await _modpacksExportService.GetExportTreeAsync(request.GameId, request.Id);
            // Success is reported whenever the service call returns. Exceptions from the service
            // or the mapper leave the method before any callback is sent.
            request.Callback(new CallbackResult<ExportModpackItemModel>(true){data = _modelMapper.Map<ExportModpackItemModel>(response)});
        }
    }
}
