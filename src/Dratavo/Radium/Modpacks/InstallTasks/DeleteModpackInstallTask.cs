/*
 * Deletes one modpack instance. Construction looks the instance up by id, throws if it is missing,
 * builds the operation context and publishes a pending event, so _instance is set before any run.
 * OnRunAsync clears read-only attributes and aborts on locked files. It then deletes the install
 * folder unless it equals the configured instance root, and removes the stored record.
 * OnCompletedAsync publishes a completion event with the project id found during the run and the
 * outcome reason.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
	internal class DeleteModpackInstallTask : BaseInstallTask
	{
		public delegate DeleteModpackInstallTask Factory(IInstallTask rootTask, string modpackId, string operationId);

		private readonly ILogger _logger;

		private readonly IModpackInstanceRepository _modpackInstancesRepository;

		private readonly IEventBusService _eventBusService;

		private readonly string _modpackId;

		/// <summary>
		/// Stays 0 unless the stored record is found during the run; it is sent in the completion
		/// event.
		/// </summary>
		private int _projectId;

		private ModpackInstance _instance;

		private ProjectOperationContext _projectOperationContext;

		/// <summary>
		/// Used when there is no parent task. It sets the status title, as the rootTask constructor
		/// does when its parent is null.
		/// </summary>
		public DeleteModpackInstallTask(ILogger logger, IModpackInstanceRepository modpackInstancesRepository, IEventBusService eventBusService, string modpackId, string operationId)
			: base(null, operationId)
		{
			_logger = logger;
			_modpackInstancesRepository = modpackInstancesRepository;
			_eventBusService = eventBusService;
			_modpackId = modpackId;
			Token.StatusTitle = Dratavo_Radium_Localization_L.Minecraft_Addon_Deleting;
			Initialize();
		}

		public DeleteModpackInstallTask(ILogger logger, IModpackInstanceRepository modpackInstancesRepository, IEventBusService eventBusService, IInstallTask rootTask, string modpackId, string operationId)
			: base(rootTask, operationId)
		{
			_logger = logger;
			_modpackInstancesRepository = modpackInstancesRepository;
			_eventBusService = eventBusService;
			_modpackId = modpackId;
			// Only a task with no root sets its own status title here.
			if (rootTask == null)
			{
				Token.StatusTitle = Dratavo_Radium_Localization_L.Minecraft_Addon_Deleting;
			}
			// Must run after the fields above are set, since it reads _modpackInstancesRepository
			// and _modpackId.
			Initialize();
		}

		protected override async Task<object> OnRunAsync()
		{
			await _eventBusService.Publish<ProjectOperationProgressEvent>(new ProjectOperationProgressEvent(_projectOperationContext, "deleting...", "Deleting Modpack...", 0, null, null, null, 0L, 0L), default(CancellationToken));
			// Read-only attributes are cleared first so that read-only files do not make the later
			// deletion fail.
			FolderUtility.RemoveReadonlyAttribute(_instance.InstallDirectory);
			// Throwing here happens before anything is deleted, so the files and the stored record
			// both stay intact.
			if (FolderUtility.AreAnyFilesLockedRecursive(_instance.InstallDirectory))
			{
				throw new InstallTaskFailedException(new IOException(), null, "Files are locked, cannot delete.");
			}
			// The comparison ignores case. When InstallPath equals the configured instance root,
			// the files are kept and only the record is removed, so that root folder is not
			// deleted.
			if (!_instance.InstallPath.Equals(ElectronSettingsManager.Instance.GetSetting<string>((ElectronSettings s) => s.MinecraftSettings.InstanceRoot, null, false), StringComparison.InvariantCultureIgnoreCase))
			{
				SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_DeletingFiles, "Deleting files...");
				await _eventBusService.Publish<ProjectOperationProgressEvent>(new ProjectOperationProgressEvent(_projectOperationContext, "deleting...", "Deleting Modpack files...", 95, null, null, null, 0L, 0L), default(CancellationToken));
				Logger.Info("Deleting all files in modpack instance at: " + _instance.InstallDirectory.FullName);
				await DeleteFolderAsync(_instance.InstallDirectory, null, false, null, null, false, 20);
				// DirectoryInfo caches Exists, so without Refresh it could still report the folder
				// from before the deletion.
				_instance.InstallDirectory.Refresh();
				if (_instance.InstallDirectory.Exists)
				{
					throw new InstallTaskFailedException(new IOException(), null, "Failed to delete instance files.");
				}
			}
			Logger.Info("Deleting modpack instance at " + _instance.InstallPath);
			ModpackInstance storedInstance;
			// The record is fetched again by _instance.Id; if it is already gone, nothing is
			// removed and _projectId stays 0.
			if (_modpackInstancesRepository.TryGet(_instance.Id, out storedInstance))
			{
				_projectId = storedInstance.ProjectId;
				_modpackInstancesRepository.DeleteModpack(storedInstance.Id.ToString());
			}
			return null;
		}

		protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
		{
			if (_modpackId != null)
			{
				// args.Exception?.Message is null when no exception is attached to the completion.
				await _eventBusService.Publish(new DeleteModpackCompletedEvent(_modpackId, _projectId, OperationContext.OperationId, args.Reason, args.Exception?.Message), default(CancellationToken));
			}
		}

		private void Initialize()
		{
			ModpackInstance modpackInstance;
			// An unknown id fails construction, so no task is created for it.
			if (!_modpackInstancesRepository.TryGet(_modpackId, out modpackInstance))
			{
				_logger.Info("Modpack " + _modpackId + " does not exist in database");
				throw new InvalidDataException("Modpack " + _modpackId + " does not exist in database");
			}
			_instance = modpackInstance;
			// The project collection is keyed by the given modpack id, while game, project and
			// file ids come from the stored instance.
			_projectOperationContext = new ProjectOperationContext(OperationContext.OperationId, new ProjectCollection(_modpackId, InstanceType.ModpackInstance), (int)_instance.GameId, _instance.ProjectId, _instance.FileId, ProjectOperationType.Delete, ProjectType.Modpack, _instance.Name, _instance.ProfileImagePath, null);
			// Constructors cannot await, so this pending event is published without waiting for it
			// to finish.
			_eventBusService.Publish<ProjectOperationProgressEvent>(new ProjectOperationProgressEvent(_projectOperationContext, "deleting...", Dratavo_Radium_Localization_L.Status_Pending, 0, null, null, null, 0L, 0L), default(CancellationToken));
		}
	}
}
