/*
 * Creates, registers and installs a new Minecraft profile instance, then reports its outcome. The
 * constructor calls Initialize, which builds the instance, creates its folders, saves its image,
 * adds it to the database and publishes an in-progress event, all before any run. OnRunAsync
 * prepares the instance, installs the game version as a child task, saves the instance, installs
 * any requested mods one at a time with progress, and optionally writes the options file.
 * OnCompletedAsync deletes the folder and database entry when the run did not succeed, publishes
 * the final status, raises the Minecraft completion event, and on success publishes an installed
 * event and installs the mod loader's API mod.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Mods;
using Dratavo.Common.IO;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;

#nullable enable
namespace Dratavo.Games.Minecraft.InstallTasks
{
	public class ProfileInstallTask : BaseInstallTask
	{
		/// <summary>
		/// Takes the constructor's non-service parameters in the same order and with the same
		/// defaults.
		/// </summary>
		public delegate ProfileInstallTask Factory(
			IInstallTask parentInstallTask,
			string requestedProfileName,
			string minecraftVersionName,
			MinecraftModLoaderVersion modLoaderVersion,
			string profileImagePath,
			string groupId,
			bool enableOptionsOverride = true,
			int addonProjectId = 0,
			ProgressReportType reportsStatus = ProgressReportType.None,
			ProjectVersion[]? projectsVersionsToInstall = null,
			InstallSource installSource = InstallSource.DeepLink);

		/// <summary>
		/// Modpack project id; it is set on the instance and sent in every operation event, and
		/// defaults to 0.
		/// </summary>
		private readonly int _addonProjectId;
		private readonly ILogger _logger;
		private readonly IProfileImageService _profileImageService;
		private readonly IFileSystemService _fileSystemService;
		private readonly IProjectRepository _projectRepository;
		private readonly IGameInstanceService _gameInstanceService;
		private readonly IModpackOptionsService _modpackOptionsService;
		private readonly IPathExService _pathExService;
		private readonly IProjectOperationTracker _addonsInstallTaskTracker;
		private readonly IEventBusService _eventBusService;
		private readonly IModpackNameSanitizer _modpackNameSanitizer;
		private readonly string _minecraftVersionName;
		/// <summary>
		/// Null means a vanilla instance; it also decides whether a mod loader is set and whether
		/// the API mod is installed after success.
		/// </summary>
		private readonly MinecraftModLoaderVersion? _modLoaderVersion;
		private readonly string _requestedProfileName;
		private readonly string _profileImagePath;
		private readonly string _groupId;
		/// <summary>
		/// Project and file pairs installed after the game version; null or empty skips that step.
		/// </summary>
		private readonly ProjectVersion[]? _projectsVersionsToInstall;
		private readonly InstallSource _installSource;

		/// <summary>
		/// Decides whether OnRunAsync writes the options file.
		/// </summary>
		private readonly bool _enableOptionsOverride;

		/// <summary>
		/// Assigned by Initialize during construction, so it is set before any public member can be
		/// read.
		/// </summary>
		private MinecraftGameInstance _minecraftGameInstance = null!;

		public ProfileInstallTask(
			ILogger logger,
			IProfileImageService profileImageService,
			IFileSystemService fileSystemService,
			IProjectRepository projectRepository,
			IGameInstanceService gameInstanceService,
			IModpackOptionsService modpackOptionsService,
			IPathExService pathExService,
			IProjectOperationTracker addonsInstallTaskTracker,
			IEventBusService eventBusService,
			IModpackNameSanitizer modpackNameSanitizer,
			IInstallTask? parentInstallTask,
			string requestedProfileName,
			string minecraftVersionName,
			MinecraftModLoaderVersion? modLoaderVersion,
			string profileImagePath,
			string groupId,
			bool enableOptionsOverride = true,
			int addonProjectId = 0,
			ProgressReportType reportsStatus = ProgressReportType.None,
			ProjectVersion[]? projectsVersionsToInstall = null,
			InstallSource installSource = InstallSource.DeepLink)
			: base(parentInstallTask, null, reportsStatus)
		{
			// This trimmed name is used as the instance name, as the input for the sanitized
			// folder name, and as the name in every event.
			_requestedProfileName = requestedProfileName.Trim();
			_logger = logger;
			_profileImageService = profileImageService;
			_fileSystemService = fileSystemService;
			_projectRepository = projectRepository;
			_gameInstanceService = gameInstanceService;
			_modpackOptionsService = modpackOptionsService;
			_minecraftVersionName = minecraftVersionName;
			_modLoaderVersion = modLoaderVersion;
			_enableOptionsOverride = enableOptionsOverride;
			_profileImagePath = profileImagePath;
			_groupId = groupId;
			_addonProjectId = addonProjectId;
			_projectsVersionsToInstall = projectsVersionsToInstall;
			_pathExService = pathExService;
			_addonsInstallTaskTracker = addonsInstallTaskTracker;
			_installSource = installSource;
			_eventBusService = eventBusService;
			_modpackNameSanitizer = modpackNameSanitizer;

			// Must stay after the field assignments, since Initialize and the methods it calls
			// read those fields.
			Initialize();
		}

		public Guid CustomProfileId => _minecraftGameInstance.Guid;

		public string InstallPath => _minecraftGameInstance.InstallPath;

		protected override async Task<object?> OnRunAsync()
		{
			try
			{
				_gameInstanceService.InitializeInstance(_minecraftGameInstance);

				var versionInstallTask = new MinecraftVersionInstallTask(
					this,
					_minecraftGameInstance,
					_minecraftGameInstance.GameVersion,
					_minecraftGameInstance.BaseModLoader);
				// The version install has to finish before the instance is saved and before mods
				// are installed into it.
				await RunChildAsync(versionInstallTask);

				_minecraftGameInstance.SaveToDisk();

				await InstallModsAsync(_minecraftGameInstance);

				// Options writing runs last, and its errors are only logged, so a failure here
				// still returns a successful result.
				if (_enableOptionsOverride)
				{
					try
					{
						_modpackOptionsService.CreateOptionsFile(_minecraftGameInstance);
					}
					catch (Exception ex)
					{
						_logger.Error($"An error has occurred while trying to save the options.txt file. Error: {ex.Message}");
					}
				}

				return _minecraftGameInstance;
			}
			catch (Exception ex)
			{
				// A disk-full error is turned into NotEnoughSpaceOnDiskException so
				// GetOperationErrorReason can map it to NotEnoughSpaceOnTheDisk; any other error
				// is rethrown with its stack intact.
				if (global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
				{
					throw new NotEnoughSpaceOnDiskException(ex.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
				}
				else
				{
					throw;
				}
			}
		}

		protected override async Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
		{
			var instance = _minecraftGameInstance;

			// Both cancellation and failure take this path; if deleting the folder throws, the
			// error is logged and the database entry is still removed.
			if (args.Reason != OperationCompletionReason.Successful)
			{
				try
				{
					StatusTitle = Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CancellingInstall;
					await DeleteFolderAsync(instance.InstallDirectory);
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "Failed to cleanup minecraft instance", instance.InstallPath);
				}

				instance.RemoveFromDatabase();
			}

			// Successful maps to Completed and Cancelled to Cancelled; any other reason maps to
			// Failed.
			var status = args.Reason == OperationCompletionReason.Successful
				? ProjectOperationStatus.Completed
				: args.Reason == OperationCompletionReason.Cancelled
					? ProjectOperationStatus.Cancelled
					: ProjectOperationStatus.Failed;

			await _eventBusService.Publish(new ProjectOperationChangedEvent(
				new ProjectOperationItem(
					OperationContext.OperationId,
					(int)GameId.Minecraft,
					_addonProjectId,
					0,
					_requestedProfileName,
					status,
					author: null,
					thumbnailUrl: instance?.ProfileImagePath,
					instanceId: instance?.Guid.ToString(),
					projectType: instance.IsVanilla ? ProjectType.Modpack : ProjectType.Modpack,
					operationType: ProjectOperationType.Install)));

			if (instance != null)
			{
				var errorReason = GetOperationErrorReason(args);
				MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, args.Exception?.Message ?? string.Empty, minecraftInstanceGuid: instance.Guid.ToString(), minecraftGameInstance: instance, errorReason: errorReason));

				if (args.Reason == OperationCompletionReason.Successful)
				{
					// Published only on success, and before the API mod install starts.
					await _eventBusService.Publish(new ModpackInstalledEvent(instance.GameTypeID, ID.ToString(), instance.Guid.ToString(), instance.ModpackProjectID, null, instance.Name, instance.ProfileImagePath));

					await InstallModloaderApiIfNeededAsync(instance);
				}
			}
		}

		private void Initialize()
		{
			// The instance has to exist before the request is built, because BuildInstallRequest
			// reads its Guid, vanilla flag and image path.
			_minecraftGameInstance = CreateMinecraftInstance();
			_minecraftGameInstance.ChangeModpackProjectId(_addonProjectId);
			_minecraftGameInstance.InstallOperation = new InstallOperation(Token, BuildInstallRequest());
			_minecraftGameInstance.InstallSource = _installSource;

			_profileImageService.SaveImage(_profileImagePath, _minecraftGameInstance);
			// Added to the database only after the image is saved, so the stored entry already has
			// its image path.
			_minecraftGameInstance.AddToDatabase();

			// The publish task is not awaited, since Initialize runs synchronously inside the
			// constructor.
			PublishProgressEvent();

			_logger.Info("Creating new instance at: " + _minecraftGameInstance.InstallPath);
		}

		/// <summary>
		/// The project collection is keyed by the instance's Guid, which links this operation to
		/// that instance.
		/// </summary>
		private ProjectOperationContext BuildInstallRequest()
		{
			return new ProjectOperationContext(
				OperationContext.OperationId,
				ProjectCollection.CreateForModpackInstance(_minecraftGameInstance.Guid.ToString()),
				(int)GameId.Minecraft,
				_addonProjectId,
				0,
				ProjectOperationType.Install,
				_minecraftGameInstance.IsVanilla ? ProjectType.Modpack : ProjectType.Modpack,
				_requestedProfileName,
				_minecraftGameInstance.ProfileImagePath,
				null);
		}

		private void PublishProgressEvent()
		{
			_eventBusService.Publish(new ProjectOperationChangedEvent(
				new ProjectOperationItem(
					OperationContext.OperationId,
					(int)GameId.Minecraft,
					_addonProjectId,
					0,
					_requestedProfileName,
					ProjectOperationStatus.InProgress,
					author: null,
					thumbnailUrl: _minecraftGameInstance.ProfileImagePath,
					instanceId: _minecraftGameInstance.Guid.ToString(),
					projectType: _minecraftGameInstance.IsVanilla ? ProjectType.Modpack : ProjectType.Modpack,
					operationType: ProjectOperationType.Install)));
		}

		private MinecraftGameInstance CreateMinecraftInstance()
		{
			var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, (MinecraftSettings?)null);
			// The folder name is made from the sanitized profile name. The path service then picks
			// a free folder under the instance root, and a null result fails the task before
			// anything is created on disk.
			var availableInstanceName = _modpackNameSanitizer.Sanitize(GameId.Minecraft, _requestedProfileName);
			var availableInstanceFolder = _pathExService.GetAvailableFolderPath(minecraftSettings.InstanceRoot, availableInstanceName);

			if (availableInstanceFolder == null)
			{
				throw new InstallTaskFailedException(new IOException(), null, "Invalid instance folder name");
			}

			var installFolder = new DirectoryInfo(availableInstanceFolder);

			var minecraftGameInstance = new MinecraftGameInstance(
				_requestedProfileName,
				installFolder.FullName,
				_minecraftVersionName,
				0,
				null,
				_groupId)
			{
				InstallDate = DateTime.UtcNow,
				IsVanilla = _modLoaderVersion == null
			};

			minecraftGameInstance.SetIsUnlocked(true);

			// Creates both the install folder and the mods folder, so mod installs have a place to
			// write.
			_fileSystemService.CreateFolderIfNotExist(minecraftGameInstance.InstallDirectory.FullName);
			_fileSystemService.CreateFolderIfNotExist(minecraftGameInstance.ModsDirectory.FullName);


			// Missing settings fall back to 0 memory and the default release type.
			minecraftGameInstance.ChangeAllocatedMemory(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MaxMemoryAllocation ?? 0, 0));
			minecraftGameInstance.ChangePreferenceReleaseType(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.PreferredReleaseFile, default(ProjectFileReleaseType)));

			if (_modLoaderVersion != null)
			{
				minecraftGameInstance.ChangeModLoader(_modLoaderVersion);
			}

			return minecraftGameInstance;
		}

		private async Task InstallModsAsync(MinecraftGameInstance instance)
		{
			if (_projectsVersionsToInstall == null || _projectsVersionsToInstall.Length == 0)
			{
				return;
			}

			// All files are fetched in one batch and keyed by file id. A pair whose file was not
			// returned gets a null file on the install call.
			var mods = _projectsVersionsToInstall.Select(mod => new ModFilePair(mod.ProjectId, mod.FileId));
			var modFiles = await _projectRepository.GetProjectFilesAsync(mods);
			var modFilesDictionary = modFiles.ToDictionary(x => x.Id, x => x);

			var totalMods = _projectsVersionsToInstall.Length;
			var installedMods = 0;

			foreach (var mod in _projectsVersionsToInstall)
			{
				// Cancellation is checked before each mod, so a cancel stops the loop between mods
				// and leads to cleanup in OnCompletedAsync.
				CheckCancellation();
				modFilesDictionary.TryGetValue(mod.FileId, out var file);
				var modTask = await instance.InstallProjectAsync(mod.ProjectId, file, false, InstallSource.Default);
				// Waiting here makes mods install one at a time, so each progress step matches a
				// finished mod.
				await modTask.WaitForCompletionAsync();

				installedMods++;
				// Integer percent after each mod: with 3 mods, after the second it is 200/3, which
				// truncates to 66.
				var percent = totalMods > 0 ? (int)((double)(installedMods * 100) / totalMods) : 0;
				var statusText = string.Format("Installing mods ({0}/{1})...", installedMods, totalMods);
				SetProgressStatus(statusText, statusText, percent);
			}
		}

		private async Task InstallModloaderApiIfNeededAsync(MinecraftGameInstance instance)
		{
			if (_modLoaderVersion == null)
			{
				return;
			}

			var modloaderType = MinecraftModloaderHelpers.GetModloaderTypeFromName(_modLoaderVersion.Name);

			// Only Forge gets no fallback to a default file; every other loader type allows one.
			var fallbackToDefaultFile = modloaderType != ModLoaderType.Forge;

			// Loader types with no known API project install nothing.
			if (!MinecraftModloaderHelpers.TryGetModloaderApiProjectId(modloaderType, out var apiModId))
			{
				return;
			}

			var file = await MinecraftInstallTaskHelper.GetLatestModFileAsync(instance, apiModId, modloaderType, fallbackToDefaultFile);

			// For Forge a missing file is logged and skipped; for other types a null file is still
			// passed on to the install call.
			if (!fallbackToDefaultFile && file == null)
			{
				_logger.Warn("No relevant modloader api mod file found for instance: '" + instance.Name + "'");
				return;
			}

			await instance.InstallProjectAsync(apiModId, file, false, InstallSource.Default);
		}

		/// <summary>
		/// The checks run in order and later ones override earlier ones: a permission error wins
		/// over a disk-full exception, which wins over an error reason in Result; with none of
		/// these, the reason is General.
		/// </summary>
		private OperationErrorReason GetOperationErrorReason(InstallTaskCompletedEventArgs args)
		{
			var errorReason = OperationErrorReason.General;
			if (args.Result is OperationErrorReason)
				errorReason = (OperationErrorReason) args.Result;
			if (args.Exception is NotEnoughSpaceOnDiskException)
				errorReason = OperationErrorReason.NotEnoughSpaceOnTheDisk;
			if (FileErrorHelper.IsPermissionRelated(args.Exception))
				errorReason = OperationErrorReason.FileAccessDenied;

			return errorReason;
		}
	}
}
