/*
 * Exports a Stardew Valley modpack instance. It writes a manifest.json that lists the instance's
 * installed projects by project and file ID, chooses which selected files go into overrides, and
 * registers progress tracking for the export task. Every method loads the instance from the
 * modpack instance repository by its ID. The manifest and the override list both draw on the
 * user's selection tree, but they filter it differently: the manifest drops projects the user
 * explicitly deselected, while the override list drops any selected file inside an installed
 * module folder.
 */
using Autofac;
using Dratavo.Domain.Collection;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Common.Extensions;
using Dratavo.Radium;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Modpacks.Export;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Modpacks.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ExportModpackSelectionItem = Dratavo.Domain.Modpacks.Export.ExportModpackSelectionItem;

namespace Dratavo.Games.StardewValley.Export
{
	class ExportStrategy : IConcreteExportStrategy
	{
		public GameId GameId => GameId.StardewValley;

		private readonly IModpackInstanceRepository _modpackInstanceRepository;
		private readonly IOperationRepository _operationRepository;
		private readonly IProjectOperationTracker _addonsInstallTaskTracker;
		public ExportStrategy(
			IModpackInstanceRepository modpackInstanceRepository,
			IOperationRepository operationRepository,
			IProjectOperationTracker addonsInstallTaskTracker)
		{
			_modpackInstanceRepository = modpackInstanceRepository;
			_operationRepository = operationRepository;
			_addonsInstallTaskTracker = addonsInstallTaskTracker;
		}

		/// <summary>
		/// Returns without tracking anything when there is no task or the instance is unknown.
		/// </summary>
		public async Task TrackTaskProgressAsync(string instanceId, IInstallTask task)
		{
			if (task == null) { return; }

			var instance = _modpackInstanceRepository.GetModpack(instanceId);
			if (instance == null) { return; }

			var operationId = task.OperationContext.OperationId;
			// The operation context is registered under its own ID before the tracker is given a
			// context that refers to that ID.
			_operationRepository.Add(operationId, task.OperationContext);

			// The context tags the operation as an Export of this instance's collection. Missing
			// project or file IDs fall back to 0, and a missing author falls back to an empty
			// string.
			var context = new ProjectOperationContext(
				operationId,
				ProjectCollection.CreateForModpackInstance(instanceId),
				(int)GameId,
				instance?.ProjectId ?? 0,
				instance?.InstalledFile?.Id ?? 0,
				ProjectOperationType.Export,
				ProjectType.Mod,
				instance.Name,
				instance.ProfileImagePath,
				instance.Authors.FirstOrDefault()?.Name ?? string.Empty);

			await _addonsInstallTaskTracker.TrackProjectInstallAsync(context, task, false);
		}


		public string[] GetExcludedFiles(string instanceId)
		{
			// Returns the same shared list for every instance; instanceId is not consulted.
			return ModpackConstants.DisabledFiles;
		}

		/// <summary>
		/// Runs synchronously and returns an already completed task. The manifest is written to
		/// tempDir before the result is built, so ManifestFilename names a file that already exists
		/// there.
		/// </summary>
		public Task<ManifestBuildResult> BuildManifestAsync(string instanceId, ExportModpackSelectionItem selectionRoot, string tempDir, string profileName, string packageVersion, string imagePath, int? recommendedRam = null)
		{
			var instance = _modpackInstanceRepository.GetModpack(instanceId);
			var modpackInstanceManifest = new ModpackInstanceManifestModel
			{
				Name = profileName,
				Author = instance.Authors.FirstOrDefault()?.Name ?? "",
				ManifestType = ManifestType.modpack.ToString(),
				ManifestVersion = 1,
				Version = packageVersion,
				Overrides = "overrides",
				GameId = (int)instance.GameId,
				Files = BuildManifestResources(instance, selectionRoot),
				Image = imagePath
			};

			modpackInstanceManifest.Save(Path.Combine(tempDir, "manifest.json"));

			var manifestResult = new ManifestBuildResult
			{
				Files = modpackInstanceManifest.Files,
				ManifestFilename = "manifest.json"
			};

			return Task.FromResult(manifestResult);
		}

		public List<ExportModpackSelectionItem> SelectOverrideTargets(
			string instanceId,
			ExportModpackSelectionItem selectionRoot,
			bool excludeJarsFromOverrides = false
		)
		{
			// Flattens the selection tree and keeps only leaves that are not disabled. A leaf
			// whose IsSelected is null counts as selected.
			var selectedItems = selectionRoot.Children.SelectNestedChildren(t => t.Children)
				.Where(t => ((t.IsSelected ?? true) && t.Children.Count == 0) && !t.IsDisabled)
				.ToList();

			var instance = _modpackInstanceRepository.GetModpack(instanceId);
			var modsDirectory = instance.ModsDirectory.FullName;

			// Builds the full folder path of every installed module. For a disabled project the
			// folder name carries the ".disabled " prefix, so module "Foo" becomes
			// "<mods>/.disabled Foo".
			var installedModulePaths = instance.InstalledProjects
				.Select(project => project.InstalledFile.Modules
					.Select(module => project.IsEnabled ? Path.Combine(modsDirectory, module.Foldername) : Path.Combine(modsDirectory, ".disabled " + module.Foldername)))
				.SelectMany(x => x).Distinct().ToArray();

			return selectedItems
				.Select(selectedItem => selectedItem)
				.Where(selectedItem => 
				{
					bool shouldInclude = true;
					foreach( string filename in installedModulePaths ) {
						// This is a substring test, so a selected file anywhere beneath an
						// installed module folder is also left out of the overrides.
						if( selectedItem.Path.Contains(filename) ) {
							shouldInclude = false;
						}
					}
					return shouldInclude;
				})
				.ToList();
		}

		private List<ManifestResource> BuildManifestResources(ModpackInstance instance, ExportModpackSelectionItem _selectionRoot)
		{
			var userResources = new List<ManifestResource>();

			// Keeps projects whose installed file is available or pending install, and excludes
			// Nested package types.
			var selectedProjects =  instance.InstalledProjects.Where(project => ( project.InstalledFile?.IsAvailable == true || project.InstalledFile?.FileStatus == Dratavo.Domain.Projects.Files.ProjectFileStatus.PendingInstall ) && project.PackageType != GameSectionPackageMapPackageType.Nested);

			// Only items explicitly set to false count as deselected; null does not. The query is
			// lazy and is re-run for each project checked below.
			var deselectedItems = _selectionRoot.Children.SelectNestedChildren(t => t.Children).Where(t => (t.IsSelected == false));

			//We need to filter out installed projects that are deselected
			var selectedProjectItems = selectedProjects.Where(item => deselectedItems.All(deselected => deselected.Path != item.InstalledFilePath));

			// Required mirrors whether the project is enabled, so disabled mods stay in the
			// manifest but are marked as not required.
			userResources.AddRange(selectedProjectItems.Select(project => new ManifestResource
			{
				ProjectID = project.ModID,
				FileID = project.InstalledFile.Id,
				Required = project.GetIsEnabled(),
				IsLocked = project.GetIsLocked()
			}));

			return userResources;
		}
	}
}
