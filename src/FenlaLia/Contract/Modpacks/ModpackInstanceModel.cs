/*
 * Holds one modpack instance's identity, install location, linked project file, authors and play
 * statistics. All values come through the single constructor, which assigns each argument to its
 * property unchecked, so nulls and any numbers pass through as given.
 */
using FenlaLia.Contract.Mods;
using FenlaLia.Contract.Project;
using System;
using System.Collections.Generic;

namespace FenlaLia.Contract.Modpacks
{
	/// <summary>
	/// Setters are private, so after construction only code inside this class could change a value,
	/// and none here does.
	/// </summary>
	public class ModpackInstanceModel
	{
		public string id { get; private set; }
		public string name { get; private set; }
		public IEnumerable<ModAuthorModel> authors { get; private set; }
		public string gameVersion { get; private set; }
		public string installPath { get; private set; }
		public int gameId { get; private set; }
		public int installedAddonCount { get; private set; }
		/// <summary>
		/// Nullable; the constructor stores null as is when it receives it.
		/// </summary>
		public int? gameVersionTypeId { get; private set; }
		public string profileImagePath { get; private set; }
		public bool allowContentManagement { get; private set; }
		public DateTime creationDate { get; private set; }
		public DateTime lastPlayed { get; private set; }
		public int playedCount { get; private set; }
		public bool hasUpdate { get; private set; }
		public int projectId { get; private set; }
		public int fileId { get; private set; }
		public AddonFileModel installedFile { get; private set; }
		public bool isUserCreated { get; private set; }

		/// <summary>
		/// Parameters are not in property order (gameVersion is fourteenth, after isUserCreated),
		/// so positional callers must follow this signature; the guid argument becomes id.
		/// </summary>
		public ModpackInstanceModel(string guid, string name, IEnumerable<ModAuthorModel> authors, string installPath, int gameId, int installedAddonCount,
			string profileImagePath, bool allowContentManagement, bool hasUpdate, int projectId, int fileId, AddonFileModel installedFile, bool isUserCreated, string gameVersion,
			DateTime creationDate, DateTime lastPlayed, int playedCount, int? gameVersionTypeId)
		{
			this.id = guid;
			this.name = name;
			// The reference is stored, not copied, so a lazy or later-changed source shows through
			// this property.
			this.authors = authors;
			this.installPath = installPath;
			this.gameId = gameId;
			this.gameVersionTypeId = gameVersionTypeId;
			this.installedAddonCount = installedAddonCount;
			this.gameVersion = gameVersion;
			this.profileImagePath = profileImagePath;
			this.hasUpdate = hasUpdate;
			this.projectId = projectId;
			this.fileId = fileId;
			this.installedFile = installedFile;
			this.creationDate = creationDate;
			this.lastPlayed = lastPlayed;
			this.playedCount = playedCount;
			this.isUserCreated = isUserCreated;
			this.allowContentManagement = allowContentManagement;
		}
	}
}
