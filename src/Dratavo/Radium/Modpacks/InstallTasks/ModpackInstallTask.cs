/*
 * Creates an empty modpack profile. It works out a folder under the app content path for the game,
 * checks that the folder stays inside it, builds a ModpackInstance with a new id, creates its
 * install and mods folders, and registers it in the repository. All of this happens in the
 * constructor through Initialize, so a constructed task already holds a registered instance.
 * RunAsync only makes sure the install folder exists and returns the instance. If the task
 * completes for any reason other than success, the folder is deleted and the instance is removed
 * from the repository.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Radium.Modpacks.InstallTasks
{
	public class ModpackInstallTask : BaseInstallTask
	{
		private readonly ILogger _logger;
		private readonly IModpackInstanceRepository _modpackInstanceRepository;
		private readonly IFileSystemService _fileSystemService;
		private readonly IModSettingsService _modSettingsService;
		
		private readonly string _requestedProfileName;
		private readonly string _requestedAuthorName;
		private readonly string _gameVersion;
		private readonly int _gameVersionTypeId;
		private readonly string _profileImagePath;
		private readonly GameId _gameID;

		private ModpackInstance _modpackInstance;

		/// <summary>
		/// Usable as soon as the constructor returns, because Initialize sets _modpackInstance.
		/// </summary>
		public Guid CustomProfileId => _modpackInstance.Id;

		public delegate ModpackInstallTask Factory(
			IInstallTask parentInstallTask,
			string requestedProfileName,
			string author,
			string gameVersion,
			int gameVersionTypeId,
			string profileImagePath,
			int gameID,
			InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.Always);

		public ModpackInstallTask(
			ILogger logger,
			IModpackInstanceRepository modpackInstanceRepository,
			IFileSystemService fileSystemService,
			IModSettingsService modSettingsService,
			IInstallTask parentInstallTask,
			string requestedProfileName,
			string author,
			string gameVersion,
			int gameVersionTypeId,
			string profileImagePath,
			GameId gameID,
			InstallTaskReportsStatusType reportsStatus = InstallTaskReportsStatusType.Always)
			: base(parentInstallTask, reportsStatus)
		{
			_logger = logger;
			_modpackInstanceRepository = modpackInstanceRepository;
			_fileSystemService = fileSystemService;
			_modSettingsService = modSettingsService;
			// Trimmed so that leading or trailing spaces do not reach the folder name; a null name
			// throws here.
			_requestedProfileName = requestedProfileName.Trim();
			_requestedAuthorName = author;
			_gameVersion = gameVersion;
			_gameVersionTypeId = gameVersionTypeId;
			_profileImagePath = profileImagePath;
			_gameID = gameID;
			Initialize();
		}

		public override async Task<object> RunAsync()
		{
			SetStatus(L.Modpack_InstallTask_Step_CreatingFolder, "Creating modpack folder...");

			var modpackDirectory = new DirectoryInfo(_modpackInstance.InstallPath);

			// Recreates the folder if it was removed between construction and running.
			if (!modpackDirectory.Exists)
			{
				Logger.Info("Creating modpack install path: " + _modpackInstance.InstallPath);
				modpackDirectory.Create();
			}

			return _modpackInstance;
		}

		/// <summary>
		/// Called by the constructor. It creates, registers and then attaches the rollback handler,
		/// so the handler captures the exact instance it must undo.
		/// </summary>
		public void Initialize()
		{
			_modpackInstance = CreateModpackInstance();
			_modpackInstanceRepository.AddModpack(_modpackInstance);

			_logger.Info("Creating new instance at: " + _modpackInstance.InstallPath);

			Completed += (args) => OnCompletion(args, _modpackInstance);
		}

		/// <summary>
		/// Deletion errors are caught and logged so that the repository entry is still removed
		/// afterwards.
		/// </summary>
		private async void OnCompletion(InstallTaskCompletedEventArgs args, ModpackInstance instance)
		{
			if (args.Reason != InstallTaskCompletionReason.Successful)
			{
				try
				{
					StatusTitle = L.Modpack_InstallTask_Step_CancellingInstall;
					await DeleteFolderAsync(instance.InstallDirectory);
				}
				catch (Exception e)
				{
					_logger.Error(e, "Failed to cleanup modpack instance", instance.InstallPath);
				}

				_modpackInstanceRepository.RemoveModpack(instance.Id);
			}
		}

		private ModpackInstance CreateModpackInstance()
		{
			SetStatus(L.Modpack_InstallTask_Step_CreatingFolder, "Creating modpack folder...");

			// GetFullPath resolves relative segments, so the containment check compares absolute
			// paths.
			var gameContentPath = Path.GetFullPath(Path.Combine(_modSettingsService.GetAppContentPath(), ModpackConstants.GameNames[_gameID]));
			var modpackPath = Path.GetFullPath(Path.Combine(gameContentPath, _requestedProfileName));

			// For example, content path C:\Content\Game with name "..\Other" resolves to
			// C:\Content\Other and is rejected. An empty name resolves to the content folder
			// itself, which lacks the trailing separator, so it is rejected too.
			if (!IsInsideFolder(modpackPath, gameContentPath))
			{
				throw new InstallTaskFailedException(new IOException(), message: "Invalid instance folder name");
			}

			var dir = new DirectoryInfo(modpackPath);

			var requestedModpackInstance = new ModpackInstance(
				Guid.NewGuid(),
				_requestedProfileName,
				_requestedAuthorName,
				_gameVersion,
				_gameVersionTypeId,
				_profileImagePath,
				dir.FullName,
				_gameID);

			// The install and mods folders are created here, before RunAsync runs.
			_fileSystemService.CreateFolderIfNotExist(requestedModpackInstance.InstallPath);
			_fileSystemService.CreateFolderIfNotExist(requestedModpackInstance.ModsDirectory.FullName);

			return requestedModpackInstance;
		}

		private static bool IsInsideFolder(string path, string folder)
		{
			// The separator is appended so that a sibling with a longer name, such as Game2
			// against Game, does not pass as a prefix match. The comparison ignores case.
			var root = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	}
}
