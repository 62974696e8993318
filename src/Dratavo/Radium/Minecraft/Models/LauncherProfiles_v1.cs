/*
 * Root object of the older launcher profiles JSON, implementing ILauncherProfiles as the newer
 * root does. Profiles and accounts are keyed dictionaries, and the selected profile and user are
 * plain strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class LauncherProfiles_v1 : ILauncherProfiles
	{
		/// <summary>
		/// Starts both dictionaries empty, so a newly built object, or JSON lacking these keys,
		/// still has collections to read and add to.
		/// </summary>
		public LauncherProfiles_v1()
		{
			Profiles = new Dictionary<string, LauncherProfile_v1>();
			AuthenticationDatabase = new Dictionary<string, AuthenticationRecord_v1>();
		}

		[JsonProperty(PropertyName = "profiles")]
		public Dictionary<string, LauncherProfile_v1> Profiles { get; set; }
		[JsonProperty(PropertyName = "selectedProfile")]
		public string SelectedProfile { get; set; }
		[JsonProperty(PropertyName = "clientToken")]
		public string ClientToken { get; set; }
		[JsonProperty(PropertyName = "authenticationDatabase")]
		public Dictionary<string, AuthenticationRecord_v1> AuthenticationDatabase { get; set; }
		[JsonProperty(PropertyName = "selectedUser")]
		public string SelectedUser { get; set; }
		[JsonProperty(PropertyName = "launcherVersion")]
		public LauncherVersion LauncherVersion { get; set; }
	}
}
