using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Voice;
using NorsaRex.Contracts;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Voice
{
	/// <summary>
	/// Null properties are left out of the JSON, so the user interface receives only the fields
	/// that were given; SessionID is the exception.
	/// </summary>
	public class VoiceSessionInfo : IDesktopAdapterModel
    {
        /// <summary>
        /// The ID of the session
        /// </summary>
        [JsonProperty]
        public string SessionID { get; private set; }
        
        /// <summary>
        /// The invite URL of the session
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string InviteUrl { get; set; }

        /// <summary>
        /// The state of the session
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public VoiceManagerState? State { get; set; }

        /// <summary>
        /// The type of the voice session
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public VoiceInstanceType? Type { get; set; }

        /// <summary>
        /// The ping to the voice session
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Ping { get; set; }

        /// <summary>
        /// The ID of the friend who owns the voice session
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? FriendID { get; set; }

        /// <summary>
        /// ID of the group who owns the voice session
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? GroupID { get; set; }

        /// <summary>
        /// The date the voice session was joined
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string JoinDateTime { get; set; }

        /// <summary>
        /// The voice session playback volume
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? PlaybackVolume { get; set; }

        /// <summary>
        /// The voice session recording volume
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? RecordingVolume { get; set; }

        /// <summary>
        /// The voice session is call muted.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsCallMuted { get; set; }

        /// <summary>
        /// The voice session is mic muted
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsMicMuted { get; set; }

        /// <summary>
        /// Audio gain control prompting
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsGainControlPrompting { get; set; }

        /// <summary>
        /// Voice session is healthy
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsHealthy { get; set; }

        /// <summary>
        /// Voice Session connection health check message.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HealthCheckMessage { get; set; }

        /// <summary>
        /// Like the other optional fields, this is omitted from the JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RegionName { get; set; }

		/// <summary>
		/// Only sessionID is required; every other argument left at its default stays null and is
		/// not serialized.
		/// </summary>
		public VoiceSessionInfo(string sessionID, string regionName = null, bool? isGainControlPrompting = null, bool? isHealthy = null, string healthCheckMessage = null, bool? isCallMuted = null, bool? isMicMuted = null, float? playbackVolume = null, float? recordingVolume = null, string inviteUrl = null, VoiceManagerState? state = null, VoiceInstanceType? type = null, int? ping = null, int? friendID = null, Guid? groupID = null, DateTime? joinDateTime = null)
		{
			SessionID = sessionID;
			InviteUrl = inviteUrl;
			State = state;
			Type = type;
			Ping = ping;
			FriendID = friendID;
			GroupID = groupID;
			// Stored as a round-trip "o" string so the JSON text keeps full precision and offset
			// information; no date means the field is omitted.
			JoinDateTime = joinDateTime.HasValue ? joinDateTime.Value.ToString("o") : null;
			PlaybackVolume = playbackVolume;
			RecordingVolume = recordingVolume;
			IsCallMuted = isCallMuted;
			IsMicMuted = isMicMuted;
			IsGainControlPrompting = isGainControlPrompting;
			IsHealthy = isHealthy;
			HealthCheckMessage = healthCheckMessage;
			RegionName = regionName;
		}
	}
}
