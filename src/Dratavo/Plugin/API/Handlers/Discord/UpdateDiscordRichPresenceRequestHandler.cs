/*
 * Handles a rich presence request by clearing the current presence when no payload is given, or
 * parsing the JSON payload and passing its fields to the presence service. Both paths invoke the
 * callback with a success result and return an already completed task.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Discord;
using Dratavo.Plugin.API.Requests.Discord;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Discord;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Discord;

/// <summary>
/// Sets or clears the user's rich presence from a JSON payload.
/// </summary>
internal class UpdateDiscordRichPresenceRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IDiscordRPCService _discordRPCService)
    : AsyncApiRequestHandlerBase<UpdateDiscordRichPresenceRequest>(requestExecutor, initializationService, true)
{
    /// <summary>
    /// Nothing here is awaited; each path returns Task.CompletedTask after invoking the callback.
    /// </summary>
    protected override Task HandleRequest(UpdateDiscordRichPresenceRequest request, CancellationToken cancellationToken)
    {
        // A null payload clears the presence.
        if (request.DataObj == null)
        {
            _discordRPCService.ClearPresence();
            request.Callback(new CallbackResult(true));
            // Returning here keeps the parse and update steps from running on a null payload.
            return Task.CompletedTask;
        }

        // No try block here, so a parse or update failure escapes before the callback is called.
        var convertedDataObj = UpdateDiscordRichPresence.FromJson(request.DataObj);
        // Arguments are positional: the literal true and default sit between the large-image text
        // and the button fields, so a change to the service's parameter order would shift every
        // later value.
        _discordRPCService.UpdatePresence(
            convertedDataObj.Details,
            convertedDataObj.State,
            convertedDataObj.ImageUrl,
            convertedDataObj.ImageText,
            convertedDataObj.LandeZoImage,
            convertedDataObj.LandeZoImageText,
            true,
            default,
            convertedDataObj.ButtonText,
            convertedDataObj.ButtonUrl,
            convertedDataObj.GameWebsiteText,
            convertedDataObj.GameWebsiteUrl,
            convertedDataObj.CommunityButtonText,
            convertedDataObj.CommunityButtonUrl);
        // Success is reported once UpdatePresence returns, without checking any result from the
        // service.
        request.Callback(new CallbackResult(true));

        return Task.CompletedTask;
    }
}
