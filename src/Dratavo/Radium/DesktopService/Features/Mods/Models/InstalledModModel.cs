/*
 * Read-only view of one installed mod as reported to callers. It combines identity, game, the
 * installed and latest file, on-disk location, dates, status flags, authors, tags, categories and
 * per-addon preferences. Every property has a private setter and is filled once by the
 * constructor, so the object does not change after it is built. The two enum arguments are stored
 * as ints.
 */
using System.Collections.Generic;
using FenlaLia.Contract.Mods;
using FenlaLia.Contract.Mods.Files;
using Dratavo.Domain.Games;
using Dratavo.Domain.Mods;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models
{
	public class InstalledModModel
	{
		public string Id { get; private set; }

		public int ModId { get; private set; }

		public int GameId { get; private set; }

		public int ModSource { get; private set; }

		public int CategoryClassId { get; private set; }

		public AddonFileModel InstalledFile { get; private set; }

		public string GameInstanceGuid { get; private set; }

		public System.DateTime DateInstalled { get; private set; }

		public System.DateTime DateUpdated { get; private set; }

		public bool IsModified { get; private set; }

		public bool IsWorkingCopy { get; private set; }

		public bool HasUpdate { get; private set; }

		public bool IsEnabled { get; private set; }

		public bool IsFuzzyMatch { get; private set; }

		public string FileName { get; private set; }

		public string FullPath { get; private set; }

		public IEnumerable<ModAuthorModel> Authors { get; private set; }

		public ModStatus Status { get; private set; }

		public string StatusText { get; private set; }

		public InstalledModModuleModel[] ModuleFolders { get; private set; }

		public AddonFileModel LatestFile { get; private set; }

		public bool SupportsBrowseFolder { get; private set; }

		public string InstallPath { get; private set; }

		public InstalledAddonPreferencesModel Preferences { get; private set; }

		public ModTagsModel[] Tags { get; private set; }

		public string Name { get; private set; }

		public string WebsiteUrl { get; private set; }

		public string ThumbnailUrl { get; private set; }

		public int PrimaryCategoryId { get; private set; }

		public bool IsLocal { get; private set; }

		public int InstallSource { get; private set; }

		public int[] CategoriesIds { get; private set; }

		/// <summary>
		/// Arguments are positional and several share a type, so order matters: fullPath comes
		/// before fileNameOnDisk, and name is third even though Name is declared later. Swapping
		/// same-typed strings or bools would compile but fill the wrong properties. Arrays and the
		/// authors sequence are stored by reference, not copied.
		/// </summary>
		public InstalledModModel(string id, int modId, string name, int gameId, ModSourceType modSource, AddonFileModel installedFile, string fullPath,
			string fileNameOnDisk, string gameInstanceGuid, System.DateTime dateInstalled, System.DateTime dateUpdated, bool isModified,
			bool isWorkingCopy, bool hasUpdate, bool isEnabled, ModStatus status, string statusText, bool isFuzzyMatch,
			InstalledModModuleModel[] moduleFolders, AddonFileModel latestFile, bool supportsBrowseFolder, string installPath,
			string websiteUrl, string thumbnailUrl, int primaryCategoryId, IEnumerable<ModAuthorModel> authors, int categoryClassId,
			InstalledAddonPreferencesModel preferences, InstallSource installSource, ModTagsModel[] tags, int[] categoriesIds)
		{
			Id = id;
			ModId = modId;
			Name = name;
			GameId = gameId;
			// The enum is stored as its underlying int, so ModSource exposes a number rather than
			// the enum name. InstallSource below is handled the same way.
			ModSource = (int)modSource;
			InstalledFile = installedFile;
			// The file name comes from fileNameOnDisk, not from the installed file model.
			FileName = fileNameOnDisk;
			FullPath = fullPath;
			GameInstanceGuid = gameInstanceGuid;
			DateInstalled = dateInstalled;
			DateUpdated = dateUpdated;
			IsModified = isModified;
			IsWorkingCopy = isWorkingCopy;
			HasUpdate = hasUpdate;
			IsEnabled = isEnabled;
			Status = status;
			StatusText = statusText;
			IsFuzzyMatch = isFuzzyMatch;
			ModuleFolders = moduleFolders;
			LatestFile = latestFile;
			SupportsBrowseFolder = supportsBrowseFolder;
			InstallPath = installPath;
			WebsiteUrl = websiteUrl;
			ThumbnailUrl = thumbnailUrl;
			PrimaryCategoryId = primaryCategoryId;
			InstallSource = (int)installSource;
			Authors = authors;
			CategoryClassId = categoryClassId;
			Preferences = preferences;
			Tags = tags;
			CategoriesIds = categoriesIds;
		}
	}
}
