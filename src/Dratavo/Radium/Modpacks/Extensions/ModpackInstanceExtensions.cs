/*
 * Maps modpack domain objects to the contract and view models sent out of the service, and maps
 * export selection trees back into domain items. Converting an instance feeds its installed
 * projects through the project, file, module, version and author helpers, and each helper yields
 * null for a null source. The export tree converters recurse through Children, so one call
 * rebuilds a whole selection tree.
 */
using System;
using System.Linq;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Mods.Files;
using Dratavo.Radium.Modpacks.Models;
using Contract = FenlaLia.Contract;

namespace Dratavo.Radium.Modpacks.Extensions
{
	public static class ModpackInstanceExtensions
	{
		/// <summary>
		/// Recurses through Children via ToExportModpackItemModels, so every descendant is
		/// converted. A null item yields null, and the list converter above it then drops it.
		/// </summary>
		public static ExportModpackItemModel ToExportModpackItemModel(this ExportModpackSelectionItem item)
		{
			if (item == null) return null;

			return new ExportModpackItemModel(
				item.Name,
				item.Path,
				item.IsSelected,
				item.IsDisabled,
				item.IsValid,
				item.IsUnknown,
				item.Children.ToExportModpackItemModels());
		}

		/// <summary>
		/// Null results are filtered out, so the array can be shorter than the input.
		/// </summary>
		public static ExportModpackItemModel[] ToExportModpackItemModels(
			this System.Collections.Generic.IEnumerable<ExportModpackSelectionItem> items)
		{
			return items.Select(i => i.ToExportModpackItemModel())
				.Where(o => o != null)
				.ToArray();
		}
		
		/// <summary>
		/// An empty Guid id is sent as an empty string rather than as the all-zero Guid text.
		/// Installed projects are converted one by one, with null entries kept.
		/// </summary>
		public static Contract.Modpacks.ModpackInstanceModel ToModpackInstanceModel(this ModpackInstance instance)
		{
			if (instance == null) return null;

			return new Contract.Modpacks.ModpackInstanceModel(
				instance.Id != Guid.Empty ? instance.Id.ToString() : string.Empty,
				instance.Name,
				instance.Author,
				instance.InstallPath,
				Convert.ToInt32(instance.GameID),
				instance.InstalledAddonCount,
				instance.ProfileImagePath,
				instance.HasProjectUpdates,
				ToProjectInstanceModels(instance.InstalledProjects).ToArray(),
				instance.GameVersion,
				instance.GameVersionTypeId
				);
		}

		/// <summary>
		/// Returns null for a null sequence because of the null-conditional; null instances inside
		/// it are dropped.
		/// </summary>
		public static Contract.Modpacks.ModpackInstanceModel[] ToModpackInstanceModels(
			this System.Collections.Generic.IEnumerable<ModpackInstance> instances)
		{
			return instances?.Select(i => i.ToModpackInstanceModel())
				.Where(o => o != null)
				.ToArray();
		}

		/// <summary>
		/// Rebuilds the domain tree depth first, copying the selected, disabled and valid flags
		/// onto each node.
		/// </summary>
		public static ExportModpackSelectionItem ToModpackExportSelectionItem(this ExportModpackItemModel root)
		{
			return new ExportModpackSelectionItem(root.Name, root.Path)
			{
				IsSelected = root.IsSelected,
				IsDisabled = root.IsDisabled,
				IsValid = root.IsValid,
				Children = root.Children.Select(ToModpackExportSelectionItem).ToList()
			};
		}

		/// <summary>
		/// Returns null, not an empty array, when the version list is null.
		/// </summary>
		private static Contract.Modpacks.SortableGameVersionModel[] ToSortableGameVersionModel(
			System.Collections.Generic.IEnumerable<SortableGameVersion> gameVersions)
		{
		    return gameVersions?.Select(gameVersion => new Contract.Modpacks.SortableGameVersionModel(
		            gameVersion.GameVersion,
		            gameVersion.GameVersionName,
		            gameVersion.GameVersionTypeId))
		        .ToArray();
		}

		private static Contract.Modpacks.ModFileModuleModel[] ToModFileModuleModels(
			System.Collections.Generic.List<Dratavo.Domain.Mods.Files.ModFileModule> modules)
		{
			return modules?.Select(module => new Contract.Modpacks.ModFileModuleModel(
				module.Foldername,
				module.Fingerprint,
				module.InvalidFingerprint))
				.ToArray();
		}

		/// <summary>
		/// The type id array is sent only if at least one version has a non-zero type id, and then
		/// every id is copied, zeros included. For example, ids [0, 0] give null and ids [0, 3]
		/// give [0, 3].
		/// </summary>
		private static Contract.Modpacks.ProjectFileModel ToProjectFileModel(Dratavo.Domain.Mods.Files.ModFile projectFile)
		{
			if (projectFile == null) return null;

			return new Contract.Modpacks.ProjectFileModel(
				projectFile.Id,
				projectFile.FileName,
				projectFile.FileDate,
				projectFile.FileStatus,
				projectFile.ReleaseType,
				projectFile.FileLength,
				projectFile.GameVersion,
				(projectFile.SortableGameVersion?.Any(x => x.GameVersionTypeId != 0) ?? false) ? projectFile.SortableGameVersion.Select(x => x.GameVersionTypeId).ToArray() : null,
				ToSortableGameVersionModel(projectFile.SortableGameVersion),
				ToModFileModuleModels(projectFile.Modules),
				projectFile.IsEarlyAccessContent
			);
		}

		private static Contract.Mods.ModAuthorModel[] ToModAuthorModels(System.Collections.Generic.IEnumerable<Dratavo.Domain.Mods.ModAuthor> modAuthors)
		{
			return modAuthors?.Select(author => new Contract.Mods.ModAuthorModel(author.Id, author.Name)).ToArray();
		}

		/// <summary>
		/// Installed and latest files both go through ToProjectFileModel, so either can be null in
		/// the result. The empty-Guid rule is the same as for instances.
		/// </summary>
		public static Contract.Modpacks.ProjectInstanceModel ToProjectInstanceModel(ProjectInstance instance)
		{
			if (instance == null) return null;

			return new Contract.Modpacks.ProjectInstanceModel(
				instance.InstanceID != Guid.Empty ? instance.InstanceID.ToString() : string.Empty,
				instance.ModID,
				instance.GameID,
				instance.CategoryClassID,
				ToProjectFileModel(instance.InstalledFile),
				instance.DateInstalled,
				instance.DateUpdated,
				instance.IsModified,
				instance.IsWorkingCopy,
				instance.IsFuzzyMatch,
				instance.IsEnabled,
				ToModAuthorModels(instance.Authors),
				instance.Status,
				ToProjectFileModel(instance.LatestFile),
				instance.Name,
				instance.WebsiteUrl,
				instance.ThumbnailUrl,
				instance.PrimaryCategoryId,
				instance.CategoriesIds.ToArray());
		}

		/// <summary>
		/// Unlike the public list converters, this keeps null entries as null items, so the output
		/// count equals the input count.
		/// </summary>
		private static System.Collections.Generic.IEnumerable<Contract.Modpacks.ProjectInstanceModel> ToProjectInstanceModels(ProjectInstance[] instances)
		{
			var result = new System.Collections.Generic.List<Contract.Modpacks.ProjectInstanceModel>();

			foreach (var instance in instances)
			{
				var item = ToProjectInstanceModel(instance);
				result.Add(item);
			}

			return result;
		}
	}
}
