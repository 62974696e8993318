using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Radium.Games;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Games;

internal class AddGameFromPathRequestHandler : AsyncApiRequestHandlerBase<AddGameFromPathRequest>
{
    private readonly GameService _gameService;

    public AddGameFromPathRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        GameService gameService)
        : base(requestExecutor, initializationService, true)
    {
        _gameService = gameService;
    }

    /// <summary>
    /// Runs game detection on the path and reports the status; the client must check the success
    /// field instead of assuming success.
    /// </summary>
    protected override async Task HandleRequest(AddGameFromPathRequest request, CancellationToken cancellationToken)
    {
        // The result may be null; the conditional reads below allow for that.
        var detected = await _gameService.DetectGameAsync(request.Path);
        var addResult = new { Status = detected?.Status, GameID = detected?.Instance?.GameTypeID ?? -1, GameInstanceGuid = detected?.Instance?.Guid.ToString() };
        // Success is true only for the Successful status; any other status is sent as its name in the
        // error field.
        request.Callback(new CallbackResult<Radium.DesktopService.Features.Mods.Models.DetectGameFromPathResult>(true, "", "")
        {
            success = addResult?.Status == Radium.Addons.Enumerations.DetectGameInstanceStatus.Successful,
            error = addResult?.Status.ToString(),
            // For now, just send the success (relies on client knowing how to check between success === true, vs success === false)
            data = new Radium.DesktopService.Features.Mods.Models.DetectGameFromPathResult()
            {
                Status = addResult.Status,
                GameID = addResult.GameID,
                GameInstanceGuid = addResult.GameInstanceGuid
            }
        });
    }
}
