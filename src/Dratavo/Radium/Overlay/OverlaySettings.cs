using System.Collections.Generic;
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Overlay
{
	/// <summary>
	/// Root of the migrated JSON. The nullable flags stay null when the old storage had no value
	/// for them.
	/// </summary>
	public class OverlaySettings: IDesktopServiceModel
	{
		public OverlaySettings()
		{
			// Keyed by GameID from the process config, not by the overlay name used in the old
			// storage.
			GameSettings = new Dictionary<int, GameSettings>();
		}
        /// <summary>
        /// Gets or sets the language code used by the overlay.
        /// </summary>
        [JsonProperty("languageCode")]
        public string LanguageCode { get; set; }

        /// <summary>
        /// Gets or sets if the overlay is locked or not
        /// </summary>
        [JsonProperty("isLocked")]
        public bool? IsLocked { get; set; }

        /// <summary>
        /// Gets or sets if the toolbar should show invites
        /// </summary>
        [JsonProperty("messageInvitesHidden")]
        public bool? MessageInvitesHidden { get; set; }

        /// <summary>
        /// Gets or sets if the voice session should show invites
        /// </summary>
        [JsonProperty("voiceSessionCollapsed")]
        public bool? VoiceSessionCollapsed { get; set; }

        /// <summary>
        /// Dictionary of game settings objects, by game id.
        /// </summary>
        [JsonProperty("gameSettings")]
        public IDictionary<int, GameSettings> GameSettings { get; private set; }
	}
}
