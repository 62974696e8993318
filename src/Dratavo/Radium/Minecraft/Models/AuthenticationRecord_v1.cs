/*
 * Holds one account entry from the older launcher profiles JSON. Each property maps to its JSON
 * key through Json.NET attributes. All values are plain strings with no parsing or checks.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class AuthenticationRecord_v1
	{
		[JsonProperty(PropertyName = "username")]
		public string Username { get; set; }
		[JsonProperty(PropertyName = "accessToken")]
		public string AccessToken { get; set; }
		[JsonProperty(PropertyName = "userid")]
		public string UserId { get; set; }
		[JsonProperty(PropertyName = "uuid")]
		public string Uuid { get; set; }
		[JsonProperty(PropertyName = "displayName")]
		public string DisplayName { get; set; }
	}
}
