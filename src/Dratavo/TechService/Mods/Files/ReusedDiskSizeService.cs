/*
 * Accumulates per-game byte counts of installed mod files and of the share counted as already
 * installed, then reports them as analytics events. Collect adds to the counters in the disk size
 * repository after each install or update, for World of Warcraft and Minecraft only.
 * SendAnalyticsAsync later reads each counter, sends one event per non-zero counter and zeroes it.
 * Counters therefore carry over between sends until an event goes out.
 */
using System.Linq;
using System.Threading.Tasks;

using Dratavo.Logging;
using Dratavo.Server.Communication.Networking;
using Dratavo.Domain.Analytics;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Minecraft;
using System;

namespace Dratavo.TechService.Mods.Files
{
    public class ReusedDiskSizeService : IReusedDiskSizeService
    {
        private const int WorldOfWarcraftGameId = 1;
        private const int MinecraftGameId = 432;
        private const string ReusedDiskSizeEventName = "cf_reused_disk_size";

        public ReusedDiskSizeService(
            IGameInstanceRepository gameInstanceRepository,
            IAnalyticsService analyticsService,
            INetworkManager networkManager,
            IDiskSizeRepository diskSizeRepository)
        {
            _gameInstanceRepository = gameInstanceRepository;
            _analyticsService = analyticsService;
            _networkManager = networkManager;
            _diskSizeRepository = diskSizeRepository;
        }

        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly INetworkManager _networkManager;
        private readonly IDiskSizeRepository _diskSizeRepository;

        /// <summary>
        /// Update the accumulation of the already installed files and total installed files. If the file has already been
        /// installed before it is considered a reused file.
        /// </summary>
        /// <param name="installModFileId">The file id of the newly installed file.</param>
        /// <param name="installModFileSize">The size of the newly installed file.</param>
        /// <param name="currentGameInstance">The current game instance for the file being updated.</param>
        /// <param name="gameId">The current game id for the file being updated.</param>
        /// <param name="isUpdate">True if the file is getting updated. False if the file is being installed.</param>
        public void Collect(int installModFileId, long installModFileSize, Guid currentGameInstance, int gameId, bool isUpdate)
        {
            // Any other game id is ignored, which also keeps calls away from repository ids that
            // have no entry.
            if (gameId == WorldOfWarcraftGameId)
            {
                CollectForWorldOfWarcraft(installModFileSize, isUpdate);
            }
            else if (gameId == MinecraftGameId)
            {
                CollectForMinecraft(installModFileId, installModFileSize, currentGameInstance);
            }
        }

        private void CollectForWorldOfWarcraft(long installModFileSize, bool isUpdate)
        {
            // For World of Warcraft only updates are counted; half the file size goes to the
            // already-installed counter and the full size to the total. Example: a 1,001-byte
            // update adds 500 (integer division) and 1,001.
            if (!isUpdate)
            {
                return;
            }

            _diskSizeRepository.AddToAlreadyInstalledModDiskSize(WorldOfWarcraftGameId, installModFileSize / 2);
            _diskSizeRepository.AddToTotalInstalledModDiskSize(WorldOfWarcraftGameId, installModFileSize);
        }

        private void CollectForMinecraft(int installModFileId, long installModFileSize, Guid currentGameInstance)
        {
            var gameInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>();

            // Looks for the same file id installed in any other Minecraft instance; the first
            // match adds the full size to the already-installed counter and the loop stops, so
            // three other instances holding the file still add it only once.
            foreach (var gameInstance in gameInstances)
            {
                // Ignore the current game instance since we need to look at files installed to other game instances
                if (currentGameInstance == gameInstance.Guid)
                {
                    continue;
                }

                var platformModFileExists = gameInstance.InstalledMods.Any(modfile => modfile.CurrentFile.Id == installModFileId);

                if (!platformModFileExists)
                {
                    continue;
                }

                _diskSizeRepository.AddToAlreadyInstalledModDiskSize(MinecraftGameId, installModFileSize);
                break;
            }

            // The total grows on every Minecraft call, whether or not the file was found
            // elsewhere.
            _diskSizeRepository.AddToTotalInstalledModDiskSize(MinecraftGameId, installModFileSize);
        }

        public async Task SendAnalyticsAsync()
        {
            // When offline nothing is sent or reset, so the counters keep growing until a later
            // online call.
            if (_networkManager.IsOffline)
            {
                return;
            }

            await SendAnalyticsEvents(WorldOfWarcraftGameId);
            await SendAnalyticsEvents(MinecraftGameId);
        }

        /// <summary>
        /// Each counter has its own try block, so a failure on one still lets the other be sent. A
        /// counter is zeroed only once its send call returns without throwing; if reading or
        /// sending throws, the error is logged and the value stays for the next attempt.
        /// </summary>
        private async Task SendAnalyticsEvents(int gameId)
        {
            try
            {
                var alreadyInstalledSize = _diskSizeRepository.GetAlreadyInstalledModDiskSize(gameId);

                // A zero counter sends no event and needs no reset.
                if(alreadyInstalledSize != 0)
                {
                    var alreadyInstalledEvent = new ReusedDiskSizeEvent(gameId, alreadyInstalledSize, "already_installed");
                    await _analyticsService.TrySendEventAsync(ReusedDiskSizeEventName, alreadyInstalledEvent);

                    _diskSizeRepository.ResetAlreadyInstalledModDiskSize(gameId);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed to send {ReusedDiskSizeEventName} type: alreadyInstalledEvent Analytic event for gameId: {gameId}");
            }

            try
            {
                var totalInstalledSize = _diskSizeRepository.GetTotalInstalledModDiskSize(gameId);

                if(totalInstalledSize != 0)
                {
                    var totalInstalledEvent = new ReusedDiskSizeEvent(gameId, totalInstalledSize, "total_installed");
                    await _analyticsService.TrySendEventAsync(ReusedDiskSizeEventName, totalInstalledEvent);

                    _diskSizeRepository.ResetTotalInstalledModDiskSize(gameId);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed to send {ReusedDiskSizeEventName} type: totalInstalledEvent Analytic event for gameId: {gameId}");
            }
        }
    }
}
