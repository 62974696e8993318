/*
 * Holds general desktop-client preferences as a plain data model that Newtonsoft.Json reads and
 * writes. Each property maps through JsonProperty to a fixed camelCase JSON key, so renaming a C#
 * property leaves the stored key unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	public class GeneralSettings
	{
		/// <summary>
		/// The JSON key is singular "allSoundDisabled" while the property name is plural; stored
		/// data is matched by the key, so the key must stay as written.
		/// </summary>
		[JsonProperty("allSoundDisabled")]
		public bool AllSoundsDisabled { get; set; }

		[JsonProperty("autoSignin")]
		public bool AutoSignin { get; set; }

		[JsonProperty("contactListExpand")]
		public ContactListExpandOption ContactListExpand { get; set; }

		[JsonProperty("emoticons")]
		public bool Emoticons { get; set; }

		[JsonProperty("hideOfflineFriends")]
		public bool HideOfflineFriends { get; set; }

		[JsonProperty("onTitlebarClose")]
		public CloseDratavoOption OnTitlebarClose { get; set; }

		[JsonProperty("openOnStartup")]
		public bool OpenOnStartup { get; set; }

		[JsonProperty("richChat")]
		public bool RichChat { get; set; }

		[JsonProperty("runAsAdmin")]
		public bool RunAsAdmin { get; set; }

		[JsonProperty("streamerMode")]
		public bool StreamerMode { get; set; }

		[JsonProperty("scrollToFirstUnreadMessage")]
		public bool ScrollToFirstUnreadMessage { get; set; }

		[JsonProperty("showPlayingCategory")]
		public bool ShowPlayingCategory { get; set; }

		[JsonProperty("theme")]
		public ThemeChoice Theme { get; set; }

		/// <summary>
		/// Arrays stay null, not empty, when the key is absent from the JSON, so readers must
		/// handle null.
		/// </summary>
		[JsonProperty("previousStartupArgs")]
		public string[] PreviousStartupArgs { get; set; }

		[JsonProperty("releaseType")]
		public ReleaseType ReleaseType { get; set; }

		[JsonProperty("showWelcomeTutorial")]
		public bool ShowWelcomeTutorial { get; set; }

		[JsonProperty("incompatibilityAlertHistory")]
		public string[] IncompatibilityAlertHistory { get; set; }

		[JsonProperty("compactFriendsList")]
		public bool CompactFriendsList { get; set; }

		[JsonProperty("lastClientVersion")]
		public string LastClientVersion { get; set; }

		[JsonProperty("referralCode")]
		public string ReferralCode { get; set; }

		/// <summary>
		/// Nullable, so a missing or null "importDate" deserializes to null rather than
		/// DateTime.MinValue.
		/// </summary>
		[JsonProperty("importDate")]
		public DateTime? ImportDate { get; set; }

		[JsonProperty("softwareRenderingMode")]
		public bool SoftwareRenderingMode { get; set; }
	}
}
