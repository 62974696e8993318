/*
 * Builds and exports selectable file trees for Minecraft game instances. GetExportTreeAsync scans
 * an instance's install path into a selection tree, preselects common content folders, flags mod
 * files as unknown until they match an installed mod, disables unexportable folders, and returns
 * the tree as ExportModpackItem models. ExportModpack takes such a model back, converts it to
 * selection items, reapplies the folder exclusion and queues an export task on the Minecraft
 * install task manager, then awaits it. Both paths load the instance from the repository by its
 * id.
 */
using Dratavo.Common.Extensions;
using Dratavo.Domain;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Modpacks.InstallTasks;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.Export
{
    internal class ModpacksExportService : IConcreteModpacksExportService
	{
		private readonly ILogger _logger;

		private readonly IGameInstanceRepository _gameInstanceRepository;

		private readonly IGameInstanceService _gameInstanceService;

		private readonly IModpackTaskFactory _modpackTaskFactory;

		private readonly InstallTaskManager _gameInstanceInstallTaskManager;

		public GameId GameId => GameId.Minecraft;
  
        public ModpacksExportService(ILogger logger, IGameInstanceRepository gameInstanceRepository, IGameInstanceService gameInstanceService, IInstallTaskManagerProvider installTaskManagerProvider, IModpackTaskFactory modpackTaskFactory)
		{
			this._logger = logger;
			this._gameInstanceRepository = gameInstanceRepository;
			this._gameInstanceService = gameInstanceService;
			this._modpackTaskFactory = modpackTaskFactory;
			// Only the Minecraft manager is kept, so every export task this service creates is
			// queued there.
			this._gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
		}

		public async Task ExportModpack(ExportModpackCommand request, string operationId = null)
		{
			this._logger.Info("Exporting game instance " + request?.ModpackId, null);
			MinecraftGameInstance modpackInstance = this._gameInstanceRepository.Get<MinecraftGameInstance>(request?.ModpackId);
			ExportModpackSelectionItem modpackSelectionItem = this.ToExportSelectionItem(request?.RootNode);
			// Reapplying the exclusion forces unexportable folders off and clears their children,
			// even if the incoming tree marks them selected.
			this.ExcludeUnexportableFolders(modpackSelectionItem);
			// When the instance has no profile image path, the default attachment URL is passed
			// instead.
			ExportModpackTask exportModpackTask = this._modpackTaskFactory.CreateExportModpackTask(modpackInstance.InstallDirectory.FullName, (GameId)modpackInstance.GameTypeID, modpackInstance.InstalledMods, request?.ModpackId, modpackSelectionItem, request.TargetPath, request.PackageName, request.PackageVersion, modpackInstance.ProfileImagePath ?? modpackInstance.GetDefaultAttachmentUrl(), request.RecommendedRam, request.ExcludeJarsFromOverrides, operationId);
			this._gameInstanceInstallTaskManager.Enqueue(exportModpackTask);
			InstallTaskCompletedEventArgs installTaskCompletedEventArgs = await exportModpackTask.WaitForCompletionAsync();
			// Only an Error completion rethrows the task's exception; any other completion reason
			// returns normally.
			if (installTaskCompletedEventArgs.Reason == OperationCompletionReason.Error)
			{
				throw installTaskCompletedEventArgs.Exception;
			}
		}

		public async Task<ExportModpackItem> GetExportTreeAsync(string minecraftGameInstanceId)
		{
			this._logger.Info("Getting game instance export items tree " + minecraftGameInstanceId, null);
			MinecraftGameInstance minecraftGameInstance = this._gameInstanceRepository.Get<MinecraftGameInstance>(minecraftGameInstanceId);
			// A null tree from BuildTree is turned into an exception, so later steps can assume a
			// root exists.
			ExportModpackSelectionItem exportTree = ExportModpackSelectionItem.ExportModpackSelectionModel.BuildTree(minecraftGameInstance.InstallPath) ?? throw new Exception("Failed getting modpack export tree");
			// Each call selects the first folder with that name at any depth, together with all of
			// its children; missing folders are skipped.
			this.SelectFolder(exportTree, "mods");
			this.SelectFolder(exportTree, "resourcepacks");
			this.SelectFolder(exportTree, "datapacks");
			this.SelectFolder(exportTree, "shaderpacks");
			this.SelectFolder(exportTree, "config");
			// The kubejs folder is preselected only when that mod is installed.
			if (minecraftGameInstance.IsModInstalled(MCConstants.KubeJSProjectId))
			{
				this.SelectFolder(exportTree, "kubejs");
			}
			// Availability is refreshed first because IsValid below is derived from IsAvailable.
			await this._gameInstanceService.UpdateInstalledFileAvailabilityAsync(minecraftGameInstance);
			// Every file under mods starts as unknown; the loop below clears the flag for each
			// file it matches to an installed mod.
			this.MarkModFilesAsUnknown(exportTree);
			this.ExcludeUnexportableFolders(exportTree);
			foreach (AddonInstance installedMod in minecraftGameInstance.InstalledMods)
			{
				ProjectFile installedFile = installedMod.InstalledFile;
				if (installedFile != null)
				{
					string path = Path.Combine(installedMod.ModFolderDir.ToString(), installedMod.FileNameOnDisk);
					// Tree item paths must equal the mod folder plus file name exactly;
					// SingleOrDefault throws if two nested items share that path.
					ExportModpackSelectionItem matchingItem = (from t in exportTree.Children.SelectNestedChildren((ExportModpackSelectionItem t) => t.Children, false)
					where t.Path == path
					select t).SingleOrDefault();
					if (matchingItem != null)
					{
						matchingItem.IsSelected = true;
						// An archived file still counts as valid even when it is not available.
						matchingItem.IsValid = (installedFile.IsAvailable || installedFile.FileStatus == ProjectFileStatus.Archived);
						matchingItem.IsUnknown = false;
						matchingItem.AllowModDistribution = installedMod.AllowModDistribution;
						if (installedMod.CategoryClassID == MCConstants.MinecraftModSectionID)
						{
							// The environment type is set only for mods in the mod section; other
							// categories keep theirs.
							matchingItem.EnvironmentType = this.GetFileEnvironmentType(installedFile);
						}
					}
				}
			}
			this.EnsureExportFolder();
			// The root is valid only when no descendant is invalid: with three files, one of them
			// invalid, the count is 1 and the root becomes invalid.
			exportTree.IsValid = (from c in exportTree.Children.SelectNestedChildren((ExportModpackSelectionItem t) => t.Children, false)
			where c.IsValid.Equals(false)
			select c).Count().Equals(0);
			return this.ToExportItemModel(exportTree);
		}

		private void SelectFolder(ExportModpackSelectionItem root, string folderName)
		{
			// The match can be at any depth, and the first one in enumeration order wins.
			ExportModpackSelectionItem folder = (from t in root.Children.SelectNestedChildren((ExportModpackSelectionItem t) => t.Children, true)
			where t.Name == folderName
			select t).FirstOrDefault();
			if (folder != null)
			{
				folder.IsSelected = true;
				folder.SelectChildren(true);
			}
		}

		private void MarkModFilesAsUnknown(ExportModpackSelectionItem exportSelectionItem)
		{
			// Only direct file children of a top-level mods folder are flagged; files in its
			// subfolders are left unchanged.
			ExportModpackSelectionItem modsFolder = exportSelectionItem.Children.FirstOrDefault((ExportModpackSelectionItem child) => child.Type == FolderSelectionType.Folder && child.Name == "mods");
			if (modsFolder == null)
			{
				return;
			}
			foreach (ExportModpackSelectionItem item in modsFolder.Children)
			{
				if (item.Type == FolderSelectionType.File)
				{
					item.IsUnknown = true;
				}
			}
		}

		private void ExcludeUnexportableFolders(ExportModpackSelectionItem exportSelectionItem)
		{
			// Recursion enters every folder, including disabled ones, so a listed name is excluded
			// at any depth.
			foreach (ExportModpackSelectionItem item in from c in exportSelectionItem.Children
			where c.Type == FolderSelectionType.Folder
			select c)
			{
				if (MCConstants.UnexportableFolders.ContainsKey(item.Name))
				{
					item.IsDisabled = true;
					item.IsSelected = false;
					item.ExportDisabledReason = MCConstants.UnexportableFolders[item.Name];
					item.SelectChildren(false);
				}
				this.ExcludeUnexportableFolders(item);
			}
		}

		private void EnsureExportFolder()
		{
			try
			{
				// A null setting skips creation; any exception is logged and swallowed, so tree
				// building never fails here.
				string setting = ElectronSettingsManager.Instance.GetSetting((ElectronSettings s) => s.MinecraftSettings.ExportRoot, null, false);
				if (setting != null && !Directory.Exists(setting))
				{
					Directory.CreateDirectory(setting);
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception, null, null);
			}
		}

		private ExportModpackSelectionItem ToExportSelectionItem(ExportModpackItem root)
		{
			// Recursive copy; the disabled reason, unknown flag and environment type are not
			// carried back.
			return new ExportModpackSelectionItem(root.Name, root.Path)
			{
				IsSelected = root.IsSelected,
				IsDisabled = root.IsDisabled,
				IsValid = root.IsValid,
				Children = (from c in root.Children select this.ToExportSelectionItem(c)).ToList(),
				AllowModDistribution = root.AllowModDistribution
			};
		}

		private ExportModpackItem ToExportItemModel(ExportModpackSelectionItem item)
		{
			// Null items map to null, and ToExportItemModels drops them from the child array.
			if (item == null)
			{
				return null;
			}
			return new ExportModpackItem(item.Name, item.Path, item.IsSelected, item.IsDisabled, item.ExportDisabledReason, item.IsValid, item.IsUnknown, item.EnvironmentType, item.AllowModDistribution, this.ToExportItemModels(item.Children));
		}

		private ExportModpackItem[] ToExportItemModels(System.Collections.Generic.IEnumerable<ExportModpackSelectionItem> items)
		{
			return (from o in items.Select(new Func<ExportModpackSelectionItem, ExportModpackItem>(this.ToExportItemModel))
			where o != null
			select o).ToArray<ExportModpackItem>();
		}

		private FileEnvironmentType? GetFileEnvironmentType(ProjectFile file)
		{
			// The version list doubles as a tag list, so ["1.20.1", "Client"] yields Client and an
			// empty list yields Unknown.
			System.Collections.Generic.List<string> gameVersion = file.GameVersion;
			if (gameVersion.IsEmpty<string>())
			{
				return FileEnvironmentType.Unknown;
			}
			if (gameVersion.Contains("Server") && gameVersion.Contains("Client"))
			{
				return FileEnvironmentType.ClientAndServer;
			}
			if (gameVersion.Contains("Client"))
			{
				return FileEnvironmentType.Client;
			}
			if (gameVersion.Contains("Server"))
			{
				return FileEnvironmentType.Server;
			}
			return FileEnvironmentType.Unknown;
		}
	}
}
