/*
 * One entry in a list of Minecraft mod loaders, holding its name, target game version, two flags
 * and a modification date, mapped to JSON keys by the attributes.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Minecraft
{
	public class MinecraftModLoaderIndex
	{
		[JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("gameVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string GameVersion { get; set; }

		/// <summary>
		/// Both flags are bools, so an absent "latest" or "recommended" key reads as false rather
		/// than unknown.
		/// </summary>
		[JsonProperty("latest", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool Latest { get; set; }

		[JsonProperty("recommended", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool Recommended { get; set; }

		[JsonProperty("dateModified", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public DateTime DateModified { get; set; }
	}
}
