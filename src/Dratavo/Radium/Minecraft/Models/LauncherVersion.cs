/*
 * Records a launcher name and two format numbers from the profiles JSON. Both profiles roots
 * reference it.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class LauncherVersion
	{
		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }
		[JsonProperty(PropertyName = "format")]
		public int Format { get; set; }
		[JsonProperty(PropertyName = "profilesFormat")]
		public int ProfilesFormat { get; set; }
	}
}
