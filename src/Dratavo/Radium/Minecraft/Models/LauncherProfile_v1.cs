/*
 * Describes one profile entry in the older launcher profiles JSON: game and Java folders,
 * arguments, last version id, window size and allowed release types. The size uses Resolution,
 * whose setters parse and clamp string values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class LauncherProfile_v1
	{
		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }
		[JsonProperty(PropertyName = "gameDir")]
		public string GameDir { get; set; }
		[JsonProperty(PropertyName = "lastVersionId")]
		public string LastVersionId { get; set; }
		[JsonProperty(PropertyName = "javaDir")]
		public string JavaDir { get; set; }
		[JsonProperty(PropertyName = "javaArgs")]
		public string JavaArgs { get; set; }
		[JsonProperty(PropertyName = "resolution")]
		public Resolution Resolution { get; set; }
		/// <summary>
		/// Kept as raw strings, not AllowedReleaseType values, so unknown names are stored without
		/// error.
		/// </summary>
		[JsonProperty(PropertyName = "allowedReleaseTypes")]
		public List<string> AllowedReleaseTypes { get; set; }
		[JsonProperty(PropertyName = "playerUUID")]
		public string PlayerUuid { get; set; }
		[JsonProperty(PropertyName = "launcherVisibilityOnGameClose")]
		public string LauncherVisibilityOnGameClose { get; set; }
	}
}
