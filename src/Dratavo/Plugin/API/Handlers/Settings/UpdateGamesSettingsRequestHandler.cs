/*
 * Saves per-game settings. The request's Settings are parsed into contract GamesSettings, each
 * game is mapped to the domain GameSettings, and the list is upserted into the settings
 * repository. Each saved game's ID is then passed to IConfiguredGames.Forget, and success is
 * reported. Unlike the other settings handlers, the base receives verifyAPIInitialization true.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Settings;
using Dratavo.Domain.Games;
using Dratavo.Domain.Settings;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Client = FenlaLia;

namespace Dratavo.Plugin.API.Handlers.Settings
{
    internal class UpdateGamesSettingsRequestHandler : AsyncApiRequestHandlerBase<UpdateGamesSettingsRequest>
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly IConfiguredGames _configuredGames;
        private readonly IModelMapper _modelMapper;

        public UpdateGamesSettingsRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, ISettingsRepository settingsRepository, IConfiguredGames configuredGames, IModelMapper modelMapper) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _settingsRepository = settingsRepository;
            _configuredGames = configuredGames;
            _modelMapper = modelMapper;
        }

        protected override Task HandleRequest(UpdateGamesSettingsRequest request, CancellationToken cancellationToken)
        {
            var contractModel = GamesSettings.FromJson(request.Settings);
            // A null parse result or a null Games list becomes an empty sequence, so an empty list
            // is upserted, nothing is forgotten and success is still reported.
            var settingsModel = from game in contractModel?.Games ?? Enumerable.Empty<Client.Contract.Settings.GameSettings>()
                select _modelMapper.Map<Domain.Settings.GameSettings>(game);

            // ToList makes the mapping run once, so the upsert and the Forget loop see the same
            // mapped objects.
            var result = settingsModel.ToList();
            _settingsRepository.UpsertGameSettings(result);

            // Forget runs only after the upsert returns, and each game's GameID is cast to GameId
            // first.
            result.ForEach(game => _configuredGames.Forget((GameId)game.GameID));
            request.Callback(new CallbackResult(success: true));

            return Task.CompletedTask;
        }
    }
}
