/*
 * JSON shape of a manifest's "minecraft" section: game version, extra Java arguments, mod loaders,
 * libraries, RAM and Java version, plus patches.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftModpackManifestGameSettings
	{
		[JsonProperty(PropertyName = "version")]
		public string Version { get; set; }

		[JsonProperty(PropertyName = "additionalJavaArgs")]
		public Dictionary<string, string> AdditionalJavaArgs { get; set; }

		[JsonProperty(PropertyName = "modLoaders")]
		public List<MinecraftModpackManifestModloader> ModLoaders { get; set; }

		[JsonProperty(PropertyName = "libraries")]
		public string Libraries { get; set; }

		[JsonProperty(PropertyName = "recommendedRam")]
		public int? RecommendedRam { get; set; }

		/// <summary>
		/// With NullValueHandling.Ignore, a null JavaVersion or Patches is left out when written,
		/// unlike the other properties, which are written as null.
		/// </summary>
		[JsonProperty(PropertyName = "javaVersion", NullValueHandling = NullValueHandling.Ignore)]
		public int? JavaVersion { get; set; }
		
		[JsonProperty(PropertyName = "patches", NullValueHandling = NullValueHandling.Ignore)]
		public List<string> Patches { get; set; }
	}
}
