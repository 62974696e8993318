/*
 * Turns the Discord rich presence client on or off according to the request's Enable flag and
 * answers through the request's callback. A failure while starting or stopping is logged, reported
 * as false, and ends the handler early, so no success callback follows it.
 */
using FenlaLia.Contract;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Discord;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.TechService.Discord;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Discord;

internal class EnableDiscordRichPresenceRequestHandler(ILogger _logger, IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, IDiscordRPCService _discordRPCService)
    : AsyncApiRequestHandlerBase<EnableDiscordRichPresenceRequest>(requestExecutor, initializationService, true)
{
    /// <summary>
    /// All work here is synchronous, so the method hands back an already completed task on every
    /// path.
    /// </summary>
    protected override Task HandleRequest(EnableDiscordRichPresenceRequest request, CancellationToken cancellationToken)
    {
        if (request.Enable)
        {
            try
            {
                _discordRPCService.Initialize();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error initializing Discord RPC client.");
                request.Callback(new CallbackResult(false));
                return Task.CompletedTask;
            }

            _logger.Info("Initialized Discord RPC client.");
        }
        else
        {
            try
            {
                _discordRPCService.ShutDown();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error Shutdown Discord RPC client.");
                request.Callback(new CallbackResult(false));
                return Task.CompletedTask;
            }

            _logger.Info("Shutdown Discord RPC client.");
        }

        // Reached only when the chosen Initialize or ShutDown call did not throw.
        request.Callback(new CallbackResult(true));

        return Task.CompletedTask;
    }
}
