/*
 * Enables or disables installed projects of a game instance as one batch. The request payload is
 * parsed into a game id, an instance id, a list of project ids and a target enabled flag. Each
 * project is switched in turn through the modpacks app service. The result for each project is
 * collected and handed back through the request's callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Modpacks;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;

namespace Dratavo.Plugin.API.Handlers.Modpack;

internal class ChangeProjectActiveStateRequestRequestHandler : AsyncApiRequestHandlerBase<UpdateInstalledProjectActiveStateRequest>
{
    private readonly IModpacksAppService _modpacksAppService;
    
    public ChangeProjectActiveStateRequestRequestHandler(IExclusiveRequestExecutor requestExecutor,
        IInitializationService initializationService, IModpacksAppService modpackAppService) : base(requestExecutor,
        initializationService, true)
    {
        _modpacksAppService = modpackAppService;
    }
    
    protected override Task HandleRequest(UpdateInstalledProjectActiveStateRequest request, CancellationToken cancellationToken)
    {
        UpdateInstalledProjectsActiveStateRequest activeStateRequest = UpdateInstalledProjectsActiveStateRequest.FromJson(request.DataObj);
        List<UpdateInstalledProjectActiveStateResponse> responses = new List<UpdateInstalledProjectActiveStateResponse>();
        // A failure on one project is caught and recorded, so the rest are still processed; three
        // ids with the second failing give success, failure with its message, success.
        foreach (string projectId in activeStateRequest.ProjectsIds)
        {
            try
            {
                _modpacksAppService.ChangeProjectActiveState(activeStateRequest.GameId, activeStateRequest.InstanceId, projectId, activeStateRequest.Enabled);
                responses.Add(new UpdateInstalledProjectActiveStateResponse
                {
                    success = true,
                    projectId = projectId
                });
            }
            catch (Exception e)
            {
                responses.Add(new UpdateInstalledProjectActiveStateResponse
                {
                    success = false,
                    projectId = projectId,
                    error = e.Message
                });
            }
        }
        // The overall result is passed as true even if every project failed, so callers read each
        // entry's success flag.
        request.Callback(new CallbackResult<UpdateInstalledProjectActiveStateResponse[]>(true, "", "")
        {
            data = responses.ToArray()
        });
        // All work above runs synchronously, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
