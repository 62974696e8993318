/*
 * Describes one installed project: its ids, the installed and latest files, install and update
 * dates, state flags, status, authors and display data. Every property has a private setter and
 * carries no JsonProperty, so only the constructor fills them, and outside code cannot change an
 * instance afterwards.
 */
using FenlaLia.Contract.Mods;
using System;
using System.Collections.Generic;

namespace FenlaLia.Contract.Modpacks
{
	public class ProjectInstanceModel
	{
		public string Id { get; private set; }

		public int ModId { get; private set; } //Project ID

		public int GameId { get; private set; }

		public int CategoryClassId { get; private set; }

		/// <summary>
		/// InstalledFile and LatestFile are independent references, and nothing here compares or
		/// links them.
		/// </summary>
		public ProjectFileModel InstalledFile { get; private set; }

		public DateTime DateInstalled { get; private set; }

		public DateTime DateUpdated { get; private set; }

		public bool IsModified { get; private set; }

		public bool IsWorkingCopy { get; private set; }

		public bool IsFuzzyMatch { get; private set; }

		public bool IsEnabled { get; private set; }

		public IEnumerable<ModAuthorModel> Authors { get; private set; }

		/// <summary>
		/// Status is passed in separately from IsWorkingCopy; the constructor does not derive one
		/// from the other, although ModStatus has a WorkingCopy member.
		/// </summary>
		public ModStatus Status { get; private set; }

		public ProjectFileModel LatestFile { get; private set; }

		public string Name { get; private set; }

		public string WebsiteUrl { get; private set; }

		public string ThumbnailUrl { get; private set; }

		/// <summary>
		/// PrimaryCategoryId is not checked against CategoriesIds.
		/// </summary>
		public int PrimaryCategoryId { get; private set; }

		public int[] CategoriesIds { get; private set; }

		/// <summary>
		/// Assigns each of its 19 parameters to the property of the same name, with no validation
		/// and no copying of the arrays or sequences.
		/// </summary>
		public ProjectInstanceModel( string id, int modId, int gameId, int categoryClassId,
			ProjectFileModel installedFile, DateTime dateInstalled,
			DateTime dateUpdated, bool isModified, bool isWorkingCopy, bool isFuzzyMatch, bool isEnabled,
			IEnumerable<ModAuthorModel> authors, ModStatus status, ProjectFileModel latestFile,
			string name, string websiteUrl, string thumbnailUrl, int primaryCategoryId, int[] categoriesIds )
		{
			Id = id;
			ModId = modId;
			GameId = gameId;
			CategoryClassId = categoryClassId;
			InstalledFile = installedFile;
			DateInstalled = dateInstalled;
			DateUpdated = dateUpdated;
			IsModified = isModified;
			IsWorkingCopy = isWorkingCopy;
			IsFuzzyMatch = isFuzzyMatch;
			IsEnabled = isEnabled;
			Authors = authors;
			Status = status;
			LatestFile = latestFile;
			Name = name;
			WebsiteUrl = websiteUrl;
			ThumbnailUrl = thumbnailUrl;
			PrimaryCategoryId = primaryCategoryId;
			CategoriesIds = categoriesIds;
		}
	}
}
