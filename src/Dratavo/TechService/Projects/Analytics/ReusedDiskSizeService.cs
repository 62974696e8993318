/*
 * Accumulates per-game disk-size counters when mods are installed, and later reports them as
 * analytics events. Collect adds to two counters in IDiskSizeRepository, the total installed size
 * and the part counted as already installed, with separate rules for World of Warcraft and
 * Minecraft. SendAnalyticsAsync reads each counter, sends a non-zero value as an event and then
 * resets that counter, so sizes accumulate between sends.
 */
namespace Dratavo.TechService.Projects.Analytics;

using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Analytics;
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Server.Communication.Networking;

public class ReusedDiskSizeService : IReusedDiskSizeService
{
    private readonly IGameInstanceRepository _gameInstanceRepository;
    private readonly IAnalyticsService _analyticsService;
    private readonly INetworkManager _networkManager;
    private readonly IDiskSizeRepository _diskSizeRepository;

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

    public void Collect(int installModFileId, long installModFileSize, Guid currentGameInstance, int gameId, bool isUpdate)
    {
        // Games other than these two are ignored and no counter changes.
        if (gameId == GameRegistry.WorldOfWarcraftGame)
        {
            CollectForWorldOfWarcraft(installModFileSize, isUpdate);
        }
        else if (gameId == GameRegistry.Minecraft.Id)
        {
            CollectForMinecraft(installModFileId, installModFileSize, currentGameInstance);
        }
    }
    
    private void CollectForWorldOfWarcraft(long installModFileSize, bool isUpdate)
    {
        // Fresh installs are not counted for World of Warcraft; only updates add to the counters.
        if (!isUpdate)
        {
            return;
        }
        // Half the file size counts as already installed and the full size as total, so a size of
        // 1000 adds 500 and 1000.
        _diskSizeRepository.AddToAlreadyInstalledModDiskSize(GameRegistry.WorldOfWarcraftGame, installModFileSize/2);
        _diskSizeRepository.AddToTotalInstalledModDiskSize(GameRegistry.WorldOfWarcraftGame, installModFileSize);
    }

    private void CollectForMinecraft(int installModFileId, long installModFileSize, Guid currentGameInstance)
    {
        var minecraftGameInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>();
        foreach (var instance in minecraftGameInstances)
        {
            //Skip current game instance
            if (currentGameInstance == instance.Guid) continue;

            // A match is a mod in another instance whose current file id equals the installed file
            // id.
            var isFileExist = instance.InstalledMods.Any(modfile => modfile.CurrentFile.Id == installModFileId);
            if (!isFileExist) continue;

            _diskSizeRepository.AddToAlreadyInstalledModDiskSize(GameRegistry.Minecraft.Id,
                installModFileSize);
            // Stopping at the first match adds the size once, even when several other instances
            // hold the file: a size of 2000 found in two other instances adds 2000, not 4000.
            break;
        }

        // The total grows on every Minecraft install, whether or not the file was found elsewhere.
        _diskSizeRepository.AddToTotalInstalledModDiskSize(GameRegistry.Minecraft.Id, installModFileSize);
    }

    public async Task SendAnalyticsAsync()
    {
        // While offline nothing is sent or reset, so the counters keep growing until a later call.
        if (_networkManager.IsOffline)
        {
            return;
        }

        await SendAnalyticsEvents(GameRegistry.WorldOfWarcraftGame);
        await SendAnalyticsEvents(GameRegistry.Minecraft.Id);
    }

    private async Task SendAnalyticsEvents(int gameId)
    {
        // The two counters are handled in separate try blocks, so a failure with the first still
        // lets the second be sent.
        try
        {
            var alreadyInstalledSize = _diskSizeRepository.GetAlreadyInstalledModDiskSize(gameId);
            if (alreadyInstalledSize != 0)
            {
                var alreadyInstalledEvent = new ReusedDiskSizeEvent(gameId, alreadyInstalledSize,
                    ReusedDiskSizeEventType.AlreadyInstalled);
                await _analyticsService.TrySendEventAsync(AnalyticsEventType.cfReusedDiskSize,
                    alreadyInstalledEvent);

                // The reset comes after the awaited send, so a send that throws leaves the counter
                // intact for the next attempt.
                _diskSizeRepository.ResetAlreadyInstalledModDiskSize(gameId);
            }
        }
        catch(Exception exception)
        {
            Logger.Error(exception, $"Failed to send {AnalyticsEventType.cfReusedDiskSize} type: alreadyInstalledEvent Analytic event for gameId: {gameId}");
        }

        try
        {
            var totalInstalledSize = _diskSizeRepository.GetTotalInstalledModDiskSize(gameId);
            if (totalInstalledSize != 0)
            {
                var totalInstalledEvent = new ReusedDiskSizeEvent(gameId, totalInstalledSize,
                    ReusedDiskSizeEventType.TotalInstalled);
                await _analyticsService.TrySendEventAsync(AnalyticsEventType.cfReusedDiskSize,
                    totalInstalledEvent);

                _diskSizeRepository.ResetTotalInstalledModDiskSize(gameId);
            }
        }
        catch(Exception exception)
        {
            Logger.Error(exception, $"Failed to send {AnalyticsEventType.cfReusedDiskSize} type: totalInstalledEvent Analytic event for gameId: {gameId}");
        }
    }
}
