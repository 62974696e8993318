/*
 * Stores Minecraft settings. The request's Settings are parsed into contract MinecraftSettings,
 * rejected with an ArgumentException when that gives null, mapped to the domain type and passed to
 * CreateOrUpdate on the Minecraft settings service. Success is reported through the callback once
 * that call returns. The base receives verifyAPIInitialization false.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Minecraft;
using FenlaLia.Contract;
using FenlaLia.Contract.Settings.Minecraft;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Settings
{
    internal class UpdateMinecraftSettingsRequestHandler : AsyncApiRequestHandlerBase<UpdateMinecraftSettingsRequest>
    {
        private readonly IMinecraftSettingsService _minecraftSettingsService;
        private readonly IModelMapper _modelMapper;

        public UpdateMinecraftSettingsRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IMinecraftSettingsService minecraftSettingsService, IModelMapper modelMapper) : base(requestExecutor, initializationService, verifyAPIInitialization: false)
        {
            _minecraftSettingsService = minecraftSettingsService;
            _modelMapper = modelMapper;
        }

        protected override Task HandleRequest(UpdateMinecraftSettingsRequest request, CancellationToken cancellationToken)
        {
            var contractModel = MinecraftSettings.FromJson(request.Settings);
            // When parsing yields null, the failure is answered as for settings that do not parse.
            if (contractModel == null)
            {
                // The throw leaves HandleRequest before mapping, so this method never calls the
                // success callback for null settings.
                throw new System.ArgumentException("No Minecraft settings given");
            }

            // Mapping runs only on a non-null contract model, so this method never hands null to
            // the mapper.
            var settingsModel = _modelMapper.Map<Domain.Settings.Minecraft.MinecraftSettings>(contractModel);
            _minecraftSettingsService.CreateOrUpdate(settingsModel);

            // Success is reported only after CreateOrUpdate returns without throwing.
            request.Callback(new CallbackResult(success: true));
            return Task.CompletedTask;
        }
    }
}
