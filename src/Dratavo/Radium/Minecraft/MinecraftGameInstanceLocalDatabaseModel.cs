/*
 * JSON storage model for a Minecraft game instance. It extends the generic instance model with mod
 * instance entries. Each property maps to a fixed JSON key, and setters are private, so values
 * arrive through Newtonsoft deserialization rather than from callers. The keys, not the property
 * names, must stay stable for stored data to keep loading.
 */
using System;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftGameInstanceLocalDatabaseModel : GameInstanceLocalDatabaseModel<ModInstanceLocalDatabaseModel>
	{
		[JsonProperty(PropertyName = "baseModLoader")]
		public MinecraftModLoaderVersionLocalDatabaseModel BaseModLoader { get; private set; }

		[JsonProperty(PropertyName = "isUnlocked")]
		public bool IsUnlocked { get; private set; }

		[JsonProperty(PropertyName = "javaArgsOverride")]
		public string JavaArgsOverride { get; private set; }

		[JsonProperty(PropertyName = "lastPlayed")]
		public DateTime LastPlayed { get; private set; }

		[JsonProperty(PropertyName = "playedCount")]
		public int PlayedCount { get; private set; }

		[JsonProperty(PropertyName = "manifest")]
		public MinecraftModpackManifest Manifest { get; private set; }

		[JsonProperty(PropertyName = "fileDate")]
		public DateTime FileDate { get; private set; }

		/// <summary>
		/// The positional JsonProperty argument sets the same key name as PropertyName does
		/// elsewhere.
		/// </summary>
		[JsonProperty("installedModpack")]
		public ModInstanceLocalDatabaseModel InstalledModpack { get; private set; }

		/// <summary>
		/// The stored key "projectID" differs from the property name, so renaming the property is
		/// safe but changing the key breaks reading existing records.
		/// </summary>
		[JsonProperty(PropertyName = "projectID")]
		public int ModpackProjectID { get; private set; }

		/// <summary>
		/// Stored under "fileID", paired with the project ID above.
		/// </summary>
		[JsonProperty(PropertyName = "fileID")]
		public int ModpackFileID { get; private set; }

		[JsonProperty(PropertyName = "customAuthor")]
		public string CustomAuthor { get; private set; }

		/// <summary>
		/// Deserializes as null when the key is absent.
		/// </summary>
		[JsonProperty(PropertyName = "modpackOverrides")]
		public string[] ModpackOverrides { get; private set; }

		[JsonProperty(PropertyName = "isMemoryOverride")]
		public bool IsMemoryOverride { get; private set; }

		[JsonProperty(PropertyName = "allocatedMemory")]
		public int AllocatedMemory { get; private set; }

		[JsonProperty(PropertyName = "profileImagePath")]
		public string ProfileImagePath { get; private set; }

		[JsonProperty(PropertyName = "isVanilla")]
		public bool IsVanilla { get; private set; }
	}
}
