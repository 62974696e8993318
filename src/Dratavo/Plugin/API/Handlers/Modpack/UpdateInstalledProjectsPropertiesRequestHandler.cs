/*
 * Applies property updates to several installed projects in one instance and returns an outcome
 * for each project. Each project object from the parsed data goes to the installed mods app
 * service, and an exception marks only that entry as failed. The instance is then saved through
 * whichever repositories recognize its id, and the outcomes become the callback's data array. The
 * save logic matches UpdateInstalledProjectLockedStateRequestHandler.
 */
using Dratavo.AppService.Mods;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.Games.Instance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class UpdateInstalledProjectsPropertiesRequestHandler : AsyncApiRequestHandlerBase<UpdateInstalledProjectPropertiesRequest>
    {
        private readonly IInstalledModsAppService _installedModAppService;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;

        public UpdateInstalledProjectsPropertiesRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IInstalledModsAppService installedModAppService,
            IGameInstanceRepository gameInstanceRepository,
            IModpackInstanceRepository modpackInstanceRepository
        ) : base(requestExecutor, initializationService, true)
        {
            _installedModAppService = installedModAppService;
            _gameInstanceRepository = gameInstanceRepository;
            _modpackInstanceRepository = modpackInstanceRepository;
        }

        protected override async Task HandleRequest(UpdateInstalledProjectPropertiesRequest request, CancellationToken cancellationToken)
        {
            // DataObj holds the JSON for UpdateInstalledProjectsPropertiesRequest, a different
            // type from the handler's own request type.
            var data = UpdateInstalledProjectsPropertiesRequest.FromJson(request.DataObj);

            // Unlike the locked-state handler, this one reads the instance id from data inside
            // UpdateProjectsProperties rather than passing it in.
            var results = UpdateProjectsProperties(data);
            
            // Saving runs after every project has been attempted, whatever the number of failures.
            this.SaveInstance(data.InstanceId);
            // The overall result always reports success, so callers must check the success field
            // of each entry.
            request.Callback(new CallbackResult<UpdateInstalledProjectPropertiesResponse[]>(true, "", "")
            {
                data = results.ToArray()
            });
        }
       


        private IEnumerable<UpdateInstalledProjectPropertiesResponse> UpdateProjectsProperties(UpdateInstalledProjectsPropertiesRequest data)
        {
            List<UpdateInstalledProjectPropertiesResponse> updateProjectsPropertiesResult = new List<UpdateInstalledProjectPropertiesResponse>();
            // Each project object is passed whole to the service, and its ProjectId is used here
            // only to label the response entry.
            foreach (var project in data.Projects)
            {
                try
                {
                    this._installedModAppService.UpdateInstalledProjectProperties(data.InstanceId, project);
                    updateProjectsPropertiesResult.Add(new UpdateInstalledProjectPropertiesResponse { success = true, projectId = project.ProjectId });
                }
                catch (Exception exc)
                {
                    // The exception message is kept and the loop continues. For example, three
                    // projects where the second throws give entries with success true, false and
                    // true.
                    updateProjectsPropertiesResult.Add(new UpdateInstalledProjectPropertiesResponse { success = false, projectId = project.ProjectId, error = exc.Message });
                }
            }
            return updateProjectsPropertiesResult;
        }

        private void SaveInstance(string instanceId)
        {
            // An id that is not a Guid skips the game instance lookup. On a match, the instance is
            // written to disk first, then the repository.
            if (Guid.TryParse(instanceId, out Guid instanceGuid) && _gameInstanceRepository.TryGet(instanceGuid, out IGameInstance gameInstance))
            {
                gameInstance.SaveToDisk();
                _gameInstanceRepository.SaveToDisk();
            }

            // Also check if it's a modpack instance
            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                // This check is independent of the game instance branch, so an id found in both
                // repositories causes both saves. The modpack instance that was found is not
                // itself used.
                _modpackInstanceRepository.SaveToDisk();
            }
        }
    }
}
