/*
 * Describes one profile entry in the newer format. Compared with the older entry it drops release
 * types, player id and visibility, adds a type and two timestamps, and uses Resolution_v2 with
 * integer dimensions.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class LauncherProfile_v2
	{
		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }
		[JsonProperty(PropertyName = "gameDir")]
		public string GameDir { get; set; }
		[JsonProperty(PropertyName = "javaDir")]
		public string JavaDir { get; set; }
		[JsonProperty(PropertyName = "lastVersionId")]
		public string LastVersionId { get; set; }
		[JsonProperty(PropertyName = "javaArgs")]
		public string JavaArgs { get; set; }
		[JsonProperty(PropertyName = "resolution")]
		public Resolution_v2 Resolution { get; set; }
		[JsonProperty(PropertyName = "type")]
		public string Type { get; set; }
		/// <summary>
		/// A non-nullable DateTime, so when the key is absent the value stays DateTime.MinValue.
		/// </summary>
		[JsonProperty(PropertyName = "created")]
		public DateTime Created { get; set; }
		[JsonProperty(PropertyName = "lastUsed")]
		public DateTime LastUsed { get; set; }
	}
}
