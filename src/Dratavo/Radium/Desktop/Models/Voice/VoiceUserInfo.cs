/*
 * Holds one voice user's state for JSON through Newtonsoft.Json. Only UserID is required; every
 * other property is nullable and left out of the JSON when null. An instance can therefore carry a
 * partial update that holds just the fields that are set.
 */
using Newtonsoft.Json;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Voice;

namespace Dratavo.Radium.Desktop.Models.Voice
{
    public class VoiceUserInfo : Dratavo.Radium.Desktop.Framework.IDesktopAdapterModel
    {
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json fill this private setter when reading JSON; with no
        /// NullValueHandling it is always written, even when 0.
        /// </summary>
        [JsonProperty]
        public int UserID { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AvatarUrl { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string InGameName { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string InGameRegion { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public VoiceInviteStatus? InviteStatus { get; private set; }

        /// <summary>
        /// A nullable bool keeps three states: null means not reported and is omitted, while false
        /// is written out.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsTalking { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Volume { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsMuted { get; private set; }

        /// <summary>
        /// Parameter order differs from property order, so pass optional values by name; new
        /// VoiceUserInfo(5, isMuted: true) serializes to just UserID and IsMuted.
        /// </summary>
        public VoiceUserInfo(
            int userID,
            bool? isMuted = null,
            float? volume = null,
            string displayName = null,
            string avatarUrl = null,
            string inGameName = null,
            string inGameRegion = null,
            VoiceInviteStatus? inviteStatus = null,
            bool? isTalking = null
            )
        {
            UserID = userID;
            DisplayName = displayName;
            AvatarUrl = avatarUrl;
            InGameName = inGameName;
            InGameRegion = inGameRegion;
            InviteStatus = inviteStatus;
            IsTalking = isTalking;
            Volume = volume;
            IsMuted = isMuted;
        }
    }
}
