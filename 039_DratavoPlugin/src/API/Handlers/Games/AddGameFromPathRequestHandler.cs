using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Plugin.App.Parts;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Games;

internal class AddGameFromPathRequestHandler : AsyncApiRequestHandlerBase<AddGameFromPathRequest>
{
    private readonly GameDetectionWrapper _gameDetectionWrapper;

    public AddGameFromPathRequestHandler(
        IRequestExecutor requestExecutor,
        IInitializationService initializationService,
        GameDetectionWrapper gameDetectionWrapper)
        : base(requestExecutor, initializationService, true)
    {
        _gameDetectionWrapper = gameDetectionWrapper;
    }

    /// <summary>
    /// Runs game detection on the path and reports the status; the client must check the success
    /// field instead of assuming success.
    /// </summary>
    protected override Task HandleRequest(AddGameFromPathRequest request, CancellationToken cancellationToken)
    {
        // The result may be null; the conditional reads below allow for that.
        var addResult = _gameDetectionWrapper.DetectGame(request.Path);
        // Success is true only for the Success status; any other status is sent as its name in the
        // error field.
        request.Callback(new CallbackResult<Radium.DesktopService.Features.Mods.Models.AddGameFromPathResult>(true, "", "")
        {
            success = addResult?.Status == Radium.Addons.Enumerations.AddGameInstanceStatus.Success,
            error = addResult?.Status.ToString(),
            // For now, just send the success (relies on client knowing how to check between success === true, vs success === false)
            data = new Radium.DesktopService.Features.Mods.Models.AddGameFromPathResult()
            {
                Status = addResult.Status,
                GameID = addResult.GameID,
                GameInstanceGuid = addResult.GameInstanceGuid
            }
        });
        return Task.CompletedTask;
    }
}
