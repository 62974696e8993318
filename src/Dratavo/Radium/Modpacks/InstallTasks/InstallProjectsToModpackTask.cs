/*
 * Installs a list of projects into one modpack instance, one child task at a time. It first
 * refreshes the listed projects and fetches all requested files in one batch. Then, for each
 * entry, it checks for cancellation, loads the project, and publishes an operation-changed event
 * and a progress event. Last it runs a project install task built by the install task factory. The
 * modpack instance is the task's result; a null or empty list returns it without any events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
	public class InstallProjectsToModpackTask : BaseInstallTask
	{
		public delegate InstallProjectsToModpackTask Factory(IInstallTask parentInstallTask, string operationId, ModpackInstance modpackInstance, ProjectToIntallInfo[] projectsToInstall, ProgressReportType reportsStatus = ProgressReportType.None, bool progressOnly = false);

		private readonly IProjectRepository _projectRepository;

		private readonly IInstallTaskFactory _installTaskFactory;

		private readonly IEventBusService _eventBusService;

		private readonly ProjectToIntallInfo[] _projectsToInstall;

		private readonly bool _progressOnly;

		private ModpackInstance _modpackInstance;

		/// <summary>
		/// Exposes the target instance's id as the profile id.
		/// </summary>
		public string CustomProfileId => _modpackInstance.Id;

		public InstallProjectsToModpackTask(ILogger logger, IProjectRepository projectRepository, IInstallTaskFactory installTaskFactory, IInstallTask parentInstallTask, IEventBusService eventBusService, string operationId, ModpackInstance modpackInstance, ProjectToIntallInfo[] projectsToInstall = null, ProgressReportType reportsStatus = ProgressReportType.None, bool progressOnly = false)
			: base(parentInstallTask, operationId, reportsStatus)
		{
			_modpackInstance = modpackInstance;
			_projectRepository = projectRepository;
			_installTaskFactory = installTaskFactory;
			_eventBusService = eventBusService;
			_projectsToInstall = projectsToInstall;
			_progressOnly = progressOnly;
		}

		protected override async Task<object> OnRunAsync()
		{
			await InstallProjectsAsync();
			return _modpackInstance;
		}

		private async Task InstallProjectsAsync()
		{
			if (_projectsToInstall == null || _projectsToInstall.Length == 0)
			{
				return;
			}
			// Select is lazy, so the update call and the file fetch each enumerate
			// _projectsToInstall again.
			IEnumerable<ModFilePair> modFilePairs = _projectsToInstall.Select((ProjectToIntallInfo mod) => new ModFilePair(mod.ProjectId, mod.FileId));
			IEnumerable<int> projectIds = modFilePairs.Select((ModFilePair x) => x.ModId);
			await _projectRepository.UpdateProjectsAsync(projectIds, true);
			IEnumerable<ProjectFile> projectFiles = await _projectRepository.GetProjectFilesAsync(modFilePairs);
			// If the fetched files contain the same Id twice, ToDictionary throws
			// ArgumentException and no project is installed.
			Dictionary<int, ProjectFile> modFilesDictionary = projectFiles.ToDictionary((ProjectFile x) => x.Id, (ProjectFile x) => x);
			Progress = 0;
			int iter = 0;
			foreach (ProjectToIntallInfo mod in _projectsToInstall)
			{
				iter++;
				// Cancellation is checked once per item, before anything is done for it, so
				// projects installed earlier stay installed.
				CheckCancellation();
				Project project = await _projectRepository.GetProjectByIdAsync(mod.ProjectId, true, false);
				ProjectFile file;
				// The lookup result is not checked. A file id missing from the fetch leaves file
				// null, so the requested file id is passed on as is.
				modFilesDictionary.TryGetValue(mod.FileId, out file);
				string msg = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_ModInstallMask.FormatWith(new object[3]
				{
					iter,
					_projectsToInstall.Length,
					project.Name
				});
				// Progress is set before the child runs: with 3 projects it goes 33.33→33,
				// 66.67→67, then 100, so it reads 100 while the last install is still running.
				Progress = Convert.ToInt32(100f / _projectsToInstall.Length * iter);
				// This event describes the modpack instance, though its project type is Mod; the
				// progress event below uses Modpack.
				await _eventBusService.Publish<ProjectOperationChangedEvent>(new ProjectOperationChangedEvent(new ProjectOperationItem(OperationContext.OperationId, (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, _modpackInstance.Name, ProjectOperationStatus.InProgress, _modpackInstance.Authors?.FirstOrDefault()?.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Id, ProjectType.Mod, null, false, ProjectOperationType.Install), null), default(CancellationToken));
				IEventBusService eventBusService = _eventBusService;
				ProjectOperationProgressEvent progressEvent = new ProjectOperationProgressEvent(new ProjectOperationContext(OperationContext.OperationId, new ProjectCollection(_modpackInstance.Id.ToString(), InstanceType.ModpackInstance), (int)_modpackInstance.GameId, _modpackInstance.ProjectId, _modpackInstance.FileId, ProjectOperationType.Install, ProjectType.Modpack, _modpackInstance.Name, _modpackInstance.ProfileImagePath, _modpackInstance.Authors?.FirstOrDefault()?.Name)
				{
					// Passes the progressOnly constructor flag through to the event.
					ProgressOnly = _progressOnly
				}, "installing...", msg, Progress, null, null, null, 0L, 0L);
				await eventBusService.Publish(progressEvent, default(CancellationToken));
				// The child gets this task as its parent, the instance id as a string, the
				// modpack's own ProjectId, and the entry's IsLocked and Required flags.
				IInstallTask installProjectTask = _installTaskFactory.CreateProjectInstallTask(this, project, _modpackInstance.Id.ToString(), mod.ProjectId, mod.FileId, _modpackInstance.ProjectId, mod.IsLocked, mod.Required);
				// Awaiting each child makes the installs run in list order, one at a time.
				await RunChildAsync(installProjectTask);
			}
		}
	}
}
