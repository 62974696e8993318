/*
 * Applies advanced settings from a request. The Settings value is deserialized into
 * AdvancedSettings, passed through the mapper to another AdvancedSettings, used to set the global
 * log level and stored on the settings repository. Success is then reported through the callback.
 * The base receives verifyAPIInitialization false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.Settings;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.Domain.Settings.Global;
using Dratavo.TechService.Discord;

namespace Dratavo.Plugin.API.Handlers.Settings
{
    internal class UpdateAdvancedSettingsRequestHandler : AsyncApiRequestHandlerBase<UpdateAdvancedSettingsRequest>
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly IModelMapper _modelMapper;
        private readonly IDiscordRPCService _discordRPCService;

        public UpdateAdvancedSettingsRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, ISettingsRepository settingsRepository, IModelMapper modelMapper, IDiscordRPCService discordRPCService) : base(requestExecutor, initializationService, verifyAPIInitialization: false)
        {
            _settingsRepository = settingsRepository;
            _modelMapper = modelMapper;
            _discordRPCService = discordRPCService;
        }

        protected override Task HandleRequest(UpdateAdvancedSettingsRequest request, CancellationToken cancellationToken)
        {
            var advancedSettings = FromJson(request.Settings);
            var domainSettings = _modelMapper.Map<AdvancedSettings>(advancedSettings);

            // The level is set before the repository write, so the new level is already in effect
            // if that write throws.
            Logger.LogLevel = (LogLevel) domainSettings.LogLevel;

            _settingsRepository.AdvancedSettings = domainSettings;

            request.Callback.Invoke(new CallbackResult(success: true));
            return Task.CompletedTask;
        }

        private AdvancedSettings FromJson(object json)
        {
            try
            {
                // A JObject, which Json.NET has already parsed, is converted directly; any other
                // value is cast to string and deserialized. A value that is neither, and any parse
                // error, end in the catch, where they are rewrapped as "Invalid advanced settings
                // parameter" with the original exception kept as inner. A null value reaches
                // DeserializeObject, which rejects it, so that case is wrapped too.
                if (json is JObject jObject)
                {
                    return jObject.ToObject<AdvancedSettings>();
                }

                return JsonConvert.DeserializeObject<AdvancedSettings>((string)json);
            }
            catch (Exception e)
            {
                throw new Exception("Invalid advanced settings parameter", e);
            }
        }
    }
}
