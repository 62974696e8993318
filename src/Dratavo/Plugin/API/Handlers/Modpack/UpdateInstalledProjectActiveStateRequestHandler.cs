/*
 * Enables or disables a batch of installed projects in one instance and reports the outcome for
 * each project. The untyped payload is read from JSON, and each project id is passed in turn to
 * the installed-mods service; every call yields either a success or a failure response. After the
 * loop, any game or modpack repository that holds the instance is saved to disk. The callback then
 * receives the per-project responses as an array.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.Games.Instance;
using Dratavo.AppService.Mods;
using Dratavo.Model.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
	internal class UpdateInstalledProjectActiveStateRequestHandler : AsyncApiRequestHandlerBase<UpdateInstalledProjectActiveStateRequest>
	{
		private readonly IInstalledModsAppService _installedModAppService;
		private readonly IModelMapper _modelMapper;
		private readonly IGameInstanceRepository _gameInstanceRepository;
		private readonly IModpackInstanceRepository _modpackInstanceRepository;

		public UpdateInstalledProjectActiveStateRequestHandler(
			IExclusiveRequestExecutor requestExecutor,
			IInitializationService initializationService,
			IInstalledModsAppService installedModAppService,
			IModelMapper modelMapper,
			IGameInstanceRepository gameInstanceRepository,
			IModpackInstanceRepository modpackInstanceRepository)
			: base(requestExecutor, initializationService, true)
		{
			_installedModAppService = installedModAppService;
			_modelMapper = modelMapper;
			_gameInstanceRepository = gameInstanceRepository;
			_modpackInstanceRepository = modpackInstanceRepository;
		}

		protected override async Task HandleRequest(UpdateInstalledProjectActiveStateRequest request, CancellationToken cancellationToken)
		{
			// The payload carries the game id, the instance id, the project ids and the enabled
			// flag.
			var data = BaseServiceRequest<UpdateInstalledProjectsActiveStateRequest>.FromJson(request.DataObj);

			var result = await ChangeProjectsActiveState(data, data.InstanceId);

			// Saving happens once after all projects are handled, including when some of them
			// failed.
			SaveInstance(data.InstanceId);

			// The overall result is reported as true, so failures show up only in each response's
			// success and error fields.
			request.Callback(new CallbackResult<UpdateInstalledProjectActiveStateResponse[]>(true, "", "")
			{
				data = result.ToArray(),
			});
		}

		private async Task<IEnumerable<UpdateInstalledProjectActiveStateResponse>> ChangeProjectsActiveState(UpdateInstalledProjectsActiveStateRequest data, string instanceId)
		{
			var listOfResponses = new List<UpdateInstalledProjectActiveStateResponse>();

			// Each project is awaited in turn, and an exception stops only that project. For
			// example, ids A, B and C where B throws give three responses: A succeeded, B failed
			// with the exception message, and C succeeded.
			foreach (var projectId in data.ProjectsIds)
			{
				try
				{
					await this._installedModAppService.ChangeProjectActiveState(data.GameId, instanceId, projectId, data.Enabled);

					listOfResponses.Add(new UpdateInstalledProjectActiveStateResponse
					{
						success = true,
						projectId = projectId,
					});
				}
				catch (Exception ex)
				{
					listOfResponses.Add(new UpdateInstalledProjectActiveStateResponse
					{
						success = false,
						projectId = projectId,
						error = ex.Message,
					});
				}
			}

			return listOfResponses;
		}

		private void SaveInstance(string instanceId)
		{
			// An id that is not a GUID names no game instance, so only the modpack repository is
			// then checked.
			if (Guid.TryParse(instanceId, out var gameInstanceId) && _gameInstanceRepository.TryGet(gameInstanceId, out _))
			{
				_gameInstanceRepository.SaveToDisk();
			}

			// This check is separate from the game-instance check, so an id found in both
			// repositories saves both, and an id found in neither saves nothing.
			if (_modpackInstanceRepository.TryGet(instanceId, out _))
			{
				_modpackInstanceRepository.SaveToDisk();
			}
		}
	}
}
