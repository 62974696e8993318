/*
 * Holds one Minecraft game instance's saved settings, play statistics and modpack details as a
 * JSON record that Json.NET reads and writes. Each property has a private setter, and Json.NET
 * still fills it during deserialization because the property carries a JsonProperty attribute, so
 * values come from stored JSON rather than from callers.
 */
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using Dratavo.Radium.Minecraft;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dratavo.Games.Minecraft
{
	/// <summary>
	/// The JSON keys come from the attributes, not the property names. Renaming a property keeps
	/// existing records readable, but changing a key string leaves that stored value unread.
	/// </summary>
	public class MinecraftGameInstanceLocalDatabaseModel : GameInstanceLocalDatabaseModel<ModInstanceLocalDatabaseModel>
	{
		[JsonProperty(PropertyName = "baseModLoader")]
		public MinecraftModLoaderVersionLocalDatabaseModel BaseModLoader { get; private set; }
		
		[JsonProperty(PropertyName = "isUnlocked")]
		public bool IsUnlocked { get; private set; }
		
		[JsonProperty(PropertyName = "javaArgsOverride")]
		public string JavaArgsOverride { get; private set; }
		
		/// <summary>
		/// With NullValueHandling.Ignore, a null dictionary is left out of the written JSON, and a
		/// null token on reading leaves the property null.
		/// </summary>
		[JsonProperty(PropertyName = "environmentVariablesOverride", NullValueHandling = NullValueHandling.Ignore)]
		public Dictionary<string, string> EnvironmentVariablesOverride { get; private set; }

		[JsonProperty(PropertyName = "javaVersionOverride", NullValueHandling = NullValueHandling.Ignore)]
		public string JavaVersionOverride { get; private set; }
		
		/// <summary>
		/// A record without this key deserializes to DateTime.MinValue, the default for DateTime.
		/// </summary>
		[JsonProperty(PropertyName = "lastPlayed")]
		public DateTime LastPlayed { get; private set; }
		
		[JsonProperty(PropertyName = "playedCount")]
		public int PlayedCount { get; private set; }
		
		[JsonProperty(PropertyName = "timePlayed")]
		public long TimePlayed { get; private set; }
		
		[JsonProperty(PropertyName = "manifest")]
		public MinecraftModpackManifest Manifest { get; private set; }
		
		[JsonProperty(PropertyName = "fileDate")]
		public DateTime FileDate { get; private set; }

		[JsonProperty("installedModpack")]
		public ModInstanceLocalDatabaseModel InstalledModpack { get; private set; }

		/// <summary>
		/// The stored key is "projectID", not "modpackProjectID", so existing data must keep this
		/// spelling.
		/// </summary>
		[JsonProperty(PropertyName = "projectID")]
		public int ModpackProjectID { get; private set; }

		[JsonProperty(PropertyName = "fileID")]
		public int ModpackFileID { get; private set; }

		[JsonProperty(PropertyName = "customAuthor")]
		public string CustomAuthor { get; private set; }

		[JsonProperty(PropertyName = "modpackOverrides")]
		public string[] ModpackOverrides { get; private set; }

		[JsonProperty(PropertyName = "isMemoryOverride")]
		public bool IsMemoryOverride { get; private set; }

		[JsonProperty(PropertyName = "allocatedMemory")]
		public int AllocatedMemory { get; private set; }

		/// <summary>
		/// Nullable, so a record missing this key stays null and can be told apart from the enum's
		/// default value.
		/// </summary>
		[JsonProperty(PropertyName = "memoryAllocatedType", NullValueHandling = NullValueHandling.Ignore)]
		public MinecraftMemoryAllocatedType? MemoryAllocatedType { get; private set; }
		
		[JsonProperty(PropertyName = "profileImagePath")]
		public string ProfileImagePath { get; private set; }
		
		[JsonProperty(PropertyName = "groupId")]
		public string GroupId { get; private set; }
		
		[JsonProperty(PropertyName = "isVanilla")]
		public bool IsVanilla { get; private set; }
	}
}
