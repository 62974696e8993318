/*
 * Refreshes the availability state of installed files for an instance whose id may belong to a
 * Minecraft game instance or to a modpack instance. The game instance repository is tried first.
 * The modpack repository is asked only when no Minecraft instance matches, and the service of the
 * matching kind performs the update. The callback reports success on every path that does not
 * throw, including when neither repository knows the id.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Games.Instance;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class RefreshInstalledFileAvailabilityRequestHandler : AsyncApiRequestHandlerBase<RefreshInstalledFileAvailabilityRequest>
    {

        /// <summary>
        /// Each repository is used only for lookup, and each service does the refresh for the
        /// instance kind its repository returns.
        /// </summary>
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IGameInstanceService _gameInstanceService;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;
        private readonly IModpackInstanceService _modpackInstanceService;

        public RefreshInstalledFileAvailabilityRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IGameInstanceRepository gameInstanceRepository,
            IGameInstanceService gameInstanceService,
            IModpackInstanceRepository modpackInstanceRepository,
            IModpackInstanceService modpackInstanceService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _gameInstanceService = gameInstanceService;
            _modpackInstanceRepository = modpackInstanceRepository;
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(RefreshInstalledFileAvailabilityRequest request, CancellationToken cancellationToken)
        {
            RefreshInstalledFileAvailabilityArgs args = RefreshInstalledFileAvailabilityArgs.FromJson(request.Args);

            // A match here ends the lookup, so the modpack path is not tried even if the modpack
            // repository also holds this id.
            if (_gameInstanceRepository.TryGet(args.InstanceId, out MinecraftGameInstance minecraftInstance))
            {
                await _gameInstanceService.UpdateInstalledFileAvailabilityAsync(minecraftInstance);
            }
            else
            {
                // A null result is treated as nothing to refresh rather than as an error.
                var modpack = _modpackInstanceRepository.GetModpack(args.InstanceId);

                if (modpack != null)
                {
                    await _modpackInstanceService.UpdateInstalledFileAvailabilityAsync(modpack);
                }
            }

            // Success is reported even when no instance matched, so this result does not tell a
            // caller whether a refresh actually ran.
            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
