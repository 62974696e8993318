/*
 * Defines the newer account entry and its helpers. Per-player display names move into a Profiles
 * dictionary of AuthenticationProfile. The file also holds an integer width and height pair and an
 * enum listing release-type names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class AuthenticationRecord_v2
	{
		[JsonProperty(PropertyName = "username")]
		public string Username { get; set; }
		[JsonProperty(PropertyName = "accessToken")]
		public string AccessToken { get; set; }
		[JsonProperty(PropertyName = "profiles")]
		public Dictionary<string, AuthenticationProfile> Profiles { get; set; }
	}

	/// <summary>
	/// Unlike Resolution, these are plain ints with no parsing or clamping, so any JSON number is
	/// taken as it is and a missing key reads as 0.
	/// </summary>
	public class Resolution_v2
	{
		[JsonProperty(PropertyName = "height")]
		public int Height { get; set; }
		[JsonProperty(PropertyName = "width")]
		public int Width { get; set; }
	}

	[Obfuscation(ApplyToMembers = true)]
	public class AuthenticationProfile
	{
		[JsonProperty(PropertyName = "displayName")]
		public string DisplayName { get; set; }
	}

	[Obfuscation(ApplyToMembers = true)]
	public enum AllowedReleaseType
	{
		snapshot,
		release,
		old_beta,
		old_alpha
	}
}
