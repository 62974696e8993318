/*
 * Handles a modpack export request. The raw export data is parsed into a request model, which is
 * mapped to an export command, and the command's package name is checked. The export service then
 * runs with the model's game id and the request's operation id. Parse and export failures go back
 * through the callback with the exception message, but an invalid package name throws out of the
 * handler instead.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API;
using Dratavo.Plugin.API.Handlers;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    class ExportModpackRequestHandler : AsyncApiRequestHandlerBase<ExportModpackRequest>
    {
        private readonly ILogger _logger;
        private readonly ICustomProfileNameValidator _customProfileNameValidator;
        private readonly IModelMapper _modelMapper;

        private readonly IModpacksExportService _modpacksExportService;

        public ExportModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, ILogger logger, IInitializationService initializationService,
            ICustomProfileNameValidator customProfileNameValidator, IModelMapper modelMapper, IModpacksExportService modpacksExportService) : base(requestExecutor, initializationService, true)
        {
            _logger = logger;
            _customProfileNameValidator = customProfileNameValidator;
            _modelMapper = modelMapper;

            _modpacksExportService = modpacksExportService;
        }


        protected override async Task HandleRequest(ExportModpackRequest request, CancellationToken cancellationToken)
        {
            ExportModpackRequestModel requestModel = null;

            try
            {
                // Any parse exception ends the request here with a failure result carrying its
                // message, so the code below never runs with a null model.
                requestModel = BaseServiceRequest<ExportModpackRequestModel>.FromJson(request.ExportData);
            }
            catch (System.Exception ex)
            {
                request.Callback(new CallbackResult(false, ex.Message));
                return;
            }

            var exportModpackCommand = _modelMapper.Map<ExportModpackCommand>(requestModel);
            // The name check runs before any export work starts. Unlike the other failures, it is
            // thrown rather than sent through the callback.
            if (!_customProfileNameValidator.IsValidate(exportModpackCommand.PackageName))
            {
                throw new Dratavo.AppService.Minecraft.Profile.InvalidProfileNameException(exportModpackCommand.PackageName);
            }
            try
            {
                // The game id is read from the parsed model, not from the mapped command.
                await _modpacksExportService.ExportModpack(requestModel.GameId, exportModpackCommand, request.OperationId);
                request.Callback(new CallbackResult(true));
            }
            catch (System.OperationCanceledException operationCanceledException)
            {
                // Cancellation carries the Cancelled reason so the caller can tell it apart
                // from an error, and it is not logged.
                request.Callback(new CallbackResult(false, operationCanceledException.Message,
                    OperationCompletionReason.Cancelled.ToString()));
            }
            catch (System.Exception exception)
            {
                // Any failure other than cancellation is logged and then reported with its message
                // and no completion reason.
                _logger.Error(exception);
                request.Callback(new CallbackResult(false, exception.Message));
            }
        }

    }
}
