/*
 * Describes the persisted JSON form of one game instance: identity, install path and name, game
 * version data, user preferences, cached scans, sync profile, installed mods and game
 * prerequisites. The caller chooses the mod entry type through the type parameter. Every property
 * has a private setter, so Json.NET fills the values during deserialization while outside code
 * only reads them.
 */
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.PackageFormats;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Games
{
	/// <summary>
	/// Opt-in serialization: a property added without JsonProperty is neither saved nor loaded.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class GameInstanceLocalDatabaseModel<TInstalledMod> where TInstalledMod : ModInstanceLocalDatabaseModel
	{
		#region Basic Game Data

		[JsonProperty("guid")]
		public Guid ID { get; private set; }

		/// <summary>
		/// Some JSON key names differ from their property names, as here and for InstalledMods;
		/// changing a key string would stop values already stored under the old key from loading.
		/// </summary>
		[JsonProperty("gameTypeID")]
		public int GameID { get; private set; }

		[JsonProperty("installPath")]
		public string InstallPath { get; private set; }

		[JsonProperty("name")]
		public string Name { get; private set; }

		[JsonProperty("cachedScans")]
		public ScanResult[] CachedScans { get; private set; }

		[JsonProperty("isValid")]
		public bool IsValid { get; private set; }

		[JsonProperty("lastPreviousMatchUpdate")]
		public DateTime LastPreviousMatchUpdate { get; private set; }

		[JsonProperty("lastRefreshAttempt")]
		public DateTime LastRefreshAttempt { get; private set; }

		[JsonProperty("isEnabled")]
		public bool IsEnabled { get; private set; }

		[JsonProperty("gameVersion")]
		public string GameVersion { get; private set; }

		[JsonProperty("gameVersionFlavor")]
		public string GameVersionFlavor { get; private set; }

		/// <summary>
		/// Null when no version type is recorded, which is distinct from any integer value.
		/// </summary>
		[JsonProperty("gameVersionTypeId")]
		public int? GameVersionTypeId { get; private set; }

		#endregion

		#region Preferences

		[JsonProperty("preferenceAlternateFile")]
		public bool PreferenceAlternateFile { get; private set; }

		[JsonProperty("preferenceAutoInstallUpdates")]
		public bool PreferenceAutoInstallUpdates { get; private set; }

		/// <summary>
		/// Nullable, unlike the other preference flags, so an unset value can be told apart from
		/// false.
		/// </summary>
		[JsonProperty("preferenceDeleteOrphanedDependencies")]
		public bool? PreferenceDeleteOrphanedDependencies { get; private set; }

		[JsonProperty("preferenceDeleteSavedVariables")]
		public bool? PreferenceDeleteSavedVariables { get; private set; }

		[JsonProperty("preferenceReleaseType")]
		public ProjectFileReleaseType PreferenceReleaseType { get; private set; }

		[JsonProperty("preferenceModdingFolderPath")]
		public string PreferenceModdingFolderPath { get; private set; }

		#endregion

		[JsonProperty("syncProfile")]
		public CSyncProfile SyncProfile { get; private set; }

		[JsonProperty("installDate")]
		public DateTime InstallDate { get; private set; }

		/// <summary>
		/// Stored under installedAddons; the element type comes from the class's type parameter.
		/// </summary>
		[JsonProperty("installedAddons")]
		public IEnumerable<TInstalledMod> InstalledMods { get; private set; }

		[JsonProperty("installedGamePrerequisites")]
		public IEnumerable<GamePrerequisiteLocalDatabaseModel> InstalledGamePrerequisites { get; private set; }

		[JsonProperty("wasNameManuallyChanged")]
		public bool WasNameManuallyChanged { get; private set; }

		[JsonProperty("wasGameVersionTypeIdManuallyChanged")]
		public bool WasGameVersionTypeIdManuallyChanged { get; private set; }
	}
}
