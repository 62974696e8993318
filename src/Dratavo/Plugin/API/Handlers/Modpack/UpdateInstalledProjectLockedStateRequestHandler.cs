/*
 * Locks or unlocks a set of installed projects in one instance and returns an outcome for each
 * project. The request's data object is parsed into the plural
 * UpdateInstalledProjectsLockedStateRequest type. Each project id is sent in turn to the installed
 * mods app service, and a failure is recorded for that project instead of stopping the batch. The
 * instance is then saved: the game instance repository is tried with the id parsed as a Guid, and
 * the modpack repository with the raw string, so either or both may be written. The collected
 * outcomes become the callback's data array.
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
    internal class UpdateInstalledProjectLockedStateRequestHandler : AsyncApiRequestHandlerBase<UpdateInstalledProjectLockedStateRequest>
    {
        private readonly IInstalledModsAppService _installedModAppService;
        private readonly IGameInstanceRepository _gameInstanceRepository;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;

        public UpdateInstalledProjectLockedStateRequestHandler(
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

        protected override async Task HandleRequest(UpdateInstalledProjectLockedStateRequest request, CancellationToken cancellationToken)
        {
            var data = UpdateInstalledProjectsLockedStateRequest.FromJson(request.DataObj);
            // The instance id is passed as its own argument, and ChangeProjectsLockedState uses
            // that parameter rather than reading data.InstanceId itself.
            var results = ChangeProjectsLockedState(data, data.InstanceId);

            // Saving runs once, after every project has been attempted, even if all of them
            // failed.
            this.SaveInstance(data.InstanceId);

            // The top-level result always reports success, and failures show up only in the
            // per-project entries of data.
            request.Callback(new CallbackResult<UpdateInstalledProjectLockedStateResponse[]>(true, "", "")
            {
                data = results.ToArray()
            });
        }


        private IEnumerable<UpdateInstalledProjectLockedStateResponse> ChangeProjectsLockedState(UpdateInstalledProjectsLockedStateRequest data, string instanceId)
        {
            List<UpdateInstalledProjectLockedStateResponse> lockedStates = new List<UpdateInstalledProjectLockedStateResponse>();
            // Project ids are handled one at a time, in order; a repeated id is processed and
            // reported once for each time it appears.
            foreach (string projectId in data.ProjectsIds)
            {
                try
                {
                    // data.Locked applies the same state to every listed project.
                    this._installedModAppService.ChangeProjectLockedState(instanceId, projectId, data.Locked);
                    lockedStates.Add(new UpdateInstalledProjectLockedStateResponse { success = true, projectId = projectId });
                }
                catch (Exception exc)
                {
                    // Any exception becomes a failed entry carrying its message, and the loop
                    // moves on. For example, ids A, B and C where B throws give three entries,
                    // with success true, false and true.
                    lockedStates.Add(new UpdateInstalledProjectLockedStateResponse { success = false, projectId = projectId, error = exc.Message });
                }
            }
            return lockedStates;
        }

        private void SaveInstance(string instanceId)
        {
            // TryParse guards the lookup, so an id that is not a Guid skips this save without
            // throwing. On a match, the instance is written before its repository.
            if (Guid.TryParse(instanceId, out Guid instanceGuid) && _gameInstanceRepository.TryGet(instanceGuid, out IGameInstance gameInstance))
            {
                gameInstance.SaveToDisk();
                _gameInstanceRepository.SaveToDisk();
            }

            // Also check if it's a modpack instance
            if (_modpackInstanceRepository.TryGet(instanceId, out var modpackInstance))
            {
                // This check is independent of the branch above, so an id known to both
                // repositories triggers both saves. Only the repository's SaveToDisk is called,
                // and the modpack instance that was found is not used.
                _modpackInstanceRepository.SaveToDisk();
            }
        }
    }
}
