/*
 * Root object of the newer launcher profiles JSON. Beyond the older root's fields it carries a
 * Settings block and analytics fields. The selected user becomes a SelectedUser object naming an
 * account and a profile, not a plain string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class LauncherProfiles_v2 : ILauncherProfiles
	{
		/// <summary>
		/// Starts both dictionaries empty, so a new object or JSON without these keys still has
		/// collections to use.
		/// </summary>
		public LauncherProfiles_v2()
		{
			Profiles = new Dictionary<string, LauncherProfile_v2>();
			AuthenticationDatabase = new Dictionary<string, AuthenticationRecord_v2>();
		}

		[JsonProperty(PropertyName = "profiles")]
		public Dictionary<string, LauncherProfile_v2> Profiles { get; set; }
		[JsonProperty(PropertyName = "clientToken")]
		public string ClientToken { get; set; }
		[JsonProperty(PropertyName = "authenticationDatabase")]
		public Dictionary<string, AuthenticationRecord_v2> AuthenticationDatabase { get; set; }
		[JsonProperty(PropertyName = "selectedUser")]
		public SelectedUser SelectedUser { get; set; }
		[JsonProperty(PropertyName = "launcherVersion")]
		public LauncherVersion LauncherVersion { get; set; }
		[JsonProperty(PropertyName = "selectedProfile")]
		public string SelectedProfile { get; set; }
		[JsonProperty(PropertyName = "settings")]
		public Settings Settings { get; set; }
		[JsonProperty(PropertyName = "analyticsToken")]
		public string AnalyticsToken { get; set; }
		/// <summary>
		/// An int, so a missing key reads as 0.
		/// </summary>
		[JsonProperty(PropertyName = "analyticsFailcount")]
		public int AnalyticsFailcount { get; set; }
	}
}
