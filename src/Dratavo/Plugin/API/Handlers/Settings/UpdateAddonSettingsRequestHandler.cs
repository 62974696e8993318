/*
 * Updates the addon settings. The request's Settings are parsed into the contract AddonsSettings,
 * mapped to the domain ModSettings and passed to the mod settings service's Update, and success is
 * then reported through the callback. The base receives verifyAPIInitialization false.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Settings.Addons;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Settings
{
    internal class UpdateAddonSettingsRequestHandler : AsyncApiRequestHandlerBase<UpdateAddonSettingsRequest>
    {
        private readonly IModSettingsService _modSettingsService;
        private readonly IModelMapper _modelMapper;

        public UpdateAddonSettingsRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IModSettingsService modSettingsService, IModelMapper modelMapper) : base(requestExecutor, initializationService, verifyAPIInitialization: false)
        {
            _modSettingsService = modSettingsService;
            _modelMapper = modelMapper;
        }

        protected override Task HandleRequest(UpdateAddonSettingsRequest request, CancellationToken cancellationToken)
        {
            // Parsing and mapping both happen before Update, so if either throws, this method
            // leaves the stored settings untouched and sends no success callback.
            var contractModel = AddonsSettings.FromJson(request.Settings);
            var settingsModel = _modelMapper.Map<ModSettings>(contractModel);

            _modSettingsService.Update(settingsModel);

            request.Callback(new CallbackResult(success: true));
            return Task.CompletedTask;
        }
    }
}
