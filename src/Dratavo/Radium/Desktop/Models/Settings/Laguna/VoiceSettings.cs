/*
 * Gathers the voice options into one JSON object, with nested device, push-to-talk, voice
 * activation and session window objects beside scalar fields. Nested objects and the fingerprint
 * array stay null when their key is missing, and the numeric fields stay 0.
 */
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class VoiceSettings
    {
        [JsonProperty("inputDevice")]
        public InputDeviceSetting InputDevice
        {
            get;
            set;
        }

        [JsonProperty("outputDevice")]
        public OutputDeviceSetting OutputDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Marked Obsolete, which only makes the compiler warn where the property is used; Json.NET
        /// still reads and writes the "pushToTalk" key.
        /// </summary>
        [JsonProperty("pushToTalk")]
        [Obsolete]
        public PushToTalkData PushToTalk
        {
            get;
            set;
        }

        [JsonProperty("voiceActivation")]
        public VoiceActivationData VoiceActivation
        {
            get;
            set;
        }

        [JsonProperty("sessionControlsWindow")]
        public SessionControlsWindowData SessionControlsWindow
        {
            get;
            set;
        }

        [JsonProperty("lastJoinCode")]
        public string LastJoinCode
        {
            get;
            set;
        }

        [JsonProperty("legacyModeAudio")]
        public bool LegacyModeAudio
        {
            get;
            set;
        }

        [JsonProperty("lastAttemptedHostId")]
        public int LastAttemptedHostId
        {
            get;
            set;
        }

        [JsonProperty("preferredVoicePort")]
        public int PreferredVoicePort
        {
            get;
            set;
        }

        /// <summary>
        /// Null, not empty, when the key is absent, so code reading it has to check for null before
        /// iterating.
        /// </summary>
        [JsonProperty("userChangedGainControlDeviceFingerprints")]
        public string[] UserChangedGainControlDeviceFingerprints
        {
            get;
            set;
        }
    }
}
