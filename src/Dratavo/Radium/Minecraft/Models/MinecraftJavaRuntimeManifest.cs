/*
 * JSON model of a Java runtime manifest: Files maps each key to a FileItem holding its type,
 * executable flag and download options, each a Target with hash, size and URL.
 */
namespace Dratavo.Radium.Minecraft.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using System;
	using System.Collections.Generic;

	public class MinecraftJavaRuntimeManifest
	{
		[JsonProperty("files")]
		public Dictionary<string, FileItem> Files { get; set; }

		public class Target
		{
			[JsonProperty("sha1")]
			public string Sha1 { get; set; }

			[JsonProperty("size")]
			public long Size { get; set; }

			[JsonProperty("url")]
			public Uri Url { get; set; }
		}

		public class Raw
		{
			public string sha1 { get; set; }
			public int size { get; set; }
			public string url { get; set; }
		}

		public class Downloads
		{
			/// <summary>
			/// Either download option may be missing from the JSON and then stays null.
			/// </summary>
			[JsonProperty("lzma")]
			public Target Lzma { get; set; }

			[JsonProperty("raw")]
			public Target Raw { get; set; }
		}

		public class FileItem
		{
			[JsonProperty("downloads")]
			public Downloads Downloads { get; set; }

			[JsonProperty("executable")]
			public bool Executable { get; set; }

			[JsonProperty("type")]
			public string Type { get; set; }
		}
	}
}
