/*
 * Describes one Minecraft mod loader version, including its download location, its install method
 * and several JSON documents kept as plain strings. ToJson writes the object with JsonConvert and
 * FromJson reads it back. Clone chains the two, making a copy through a round trip in text. Every
 * property is a string, enum or bool, so that copy shares no mutable state with the source.
 */
using System;
using Newtonsoft.Json;
using Dratavo.Domain.Minecraft.ModLoader;

namespace Dratavo.Server.Contract.Minecraft
{
	public class MinecraftModLoaderVersion
	{
		[JsonProperty("forgeVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string ForgeVersion { get; set; }

		[JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ModLoaderType Type { get; set; }

		[JsonProperty("downloadUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string DownloadUrl { get; set; }

		[JsonProperty("filename", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Filename { get; set; }

		[JsonProperty("installMethod", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ModLoaderInstallMethod InstallMethod { get; set; }

		[JsonProperty("latest", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool Latest { get; set; }

		[JsonProperty("recommended", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool Recommended { get; set; }

		/// <summary>
		/// VersionJson, AdditionalFilesJson and InstallProfileJson hold JSON as string values, so
		/// on output they appear as escaped strings inside the outer object, not as child objects.
		/// </summary>
		[JsonProperty("versionJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string VersionJson { get; set; }

		[JsonProperty("librariesInstallLocation", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string LibrariesInstallLocation { get; set; }

		[JsonProperty("minecraftVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string MinecraftVersion { get; set; }

		[JsonProperty("additionalFilesJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string AdditionalFilesJson { get; set; }

		[JsonProperty("installProfileJson", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string InstallProfileJson { get; set; }


		/// <summary>
		/// Uses JsonConvert defaults together with the attribute key names; null strings are
		/// omitted from the text.
		/// </summary>
		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Serializes, then parses the text again. The result is a new instance holding the same
		/// values, and a property that is null on the source is absent from the text and stays null
		/// on the copy.
		/// </summary>
		public MinecraftModLoaderVersion Clone()
		{
			return FromJson(ToJson());
		}

		/// <summary>
		/// JsonConvert throws on malformed text, and the JSON literal null yields a null result.
		/// </summary>
		public static MinecraftModLoaderVersion FromJson(string data)
    {
			return JsonConvert.DeserializeObject<MinecraftModLoaderVersion>(data);
    }
	}
}
