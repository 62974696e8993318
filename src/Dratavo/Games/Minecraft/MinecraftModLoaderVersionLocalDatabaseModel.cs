/*
 * Shape of one mod loader version record, mapped by Newtonsoft.Json from camelCase JSON names.
 * Every field is optional, and a JSON null is skipped, leaving the property at its default: null
 * for strings, false for Latest and Recommended, and the enum default for Type and InstallMethod.
 * Setters are private, and the JsonProperty attribute lets Json.NET assign them, so other code
 * only reads these values.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft
{
	public class MinecraftModLoaderVersionLocalDatabaseModel
	{
		[JsonProperty( "forgeVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public string ForgeVersion { get; private set; }

		[JsonProperty( "name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public string Name { get; private set; }

		[JsonProperty( "type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public ModLoaderType Type { get; private set; }

		[JsonProperty( "downloadUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public string DownloadUrl { get; private set; }

		[JsonProperty( "filename", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public string Filename { get; private set; }

		[JsonProperty( "installMethod", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public ModLoaderInstallMethod InstallMethod { get; private set; }

		[JsonProperty( "latest", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public bool Latest { get; private set; }

		[JsonProperty( "recommended", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
		public bool Recommended { get; private set; }

		/// <summary>
		/// VersionJson, AdditionalFilesJson and InstallProfileJson are kept as plain strings;
		/// nothing in this class parses them.
		/// </summary>
		[JsonProperty("versionJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string VersionJson { get; private set; }

        [JsonProperty("librariesInstallLocation", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LibrariesInstallLocation { get; private set; }

        [JsonProperty( "minecraftVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string MinecraftVersion { get; private set; }

		[JsonProperty( "additionalFilesJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string AdditionalFilesJson { get; private set; }

        [JsonProperty("installProfileJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string InstallProfileJson { get; private set; }
    }
}
