namespace Dratavo.Radium.Voice
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Dratavo.Common;
    using Dratavo.Radium.Settings;
    using Newtonsoft.Json;
    using Dratavo.Radium.Networking;

    [MirroredSingleton]
    public class VoiceSettings : BaseSettings<VoiceSettings>
    {
        public VoiceSettings()
        {
        }

        private bool _muteNotificationSoundsInGame;

        /// <summary>
        /// Gets or sets whether notification sounds should be muted while in game.
        /// </summary>
        [MirroredProperty]
        public bool MuteNotificationSoundsInGame
        {
            get { return _muteNotificationSoundsInGame; }
            set { this.SetField(ref _muteNotificationSoundsInGame, value, "VoiceSettings.MuteNotificationSoundsInGame"); }
        }

        private bool _enableSoundNotifications;

        /// <summary>
        /// Gets or sets whether notification sounds are enabled.
        /// </summary>
        [MirroredProperty]
        public bool EnableSoundNotifications 
        {
            get { return _enableSoundNotifications; }
            set { this.SetField(ref _enableSoundNotifications, value, "VoiceSettings.EnableSoundNotifications"); }
        }

        private string _lastJoinCode;
        /// <summary>
        /// Gets or sets the last join code entered in the UI.
        /// </summary>
        public string LastJoinCode
        {
            get { return _lastJoinCode; }
            set { this.SetField(ref _lastJoinCode, value, "VoiceSettings.LastJoinCode"); }
        }

        private string _preferredPlaybackDevice;
        /// <summary>
        /// Gets or sets the preferred audio playback device.
        /// </summary>
        public string PreferredPlaybackDevice
        {
            get { return _preferredPlaybackDevice; }
            set { this.SetField(ref _preferredPlaybackDevice, value, "VoiceSettings.PreferredPlaybackDevice"); }
        }

        private string _preferredPlaybackDeviceFingerprint;
        /// <summary>
        /// Gets or sets the fingerprint of the last preferred playback device.  
        /// This helps us detect when names are wrong due to aliasing. It is optional.
        /// </summary>
        public string PreferredPlaybackDeviceFingerprint
        {
            get { return _preferredPlaybackDeviceFingerprint; }
            set { this.SetField(ref _preferredPlaybackDeviceFingerprint, value, "VoiceSettings.PreferredPlaybackDeviceFingerprint"); }
        }

        private string _preferredRecordingDevice;
        /// <summary>
        /// Gets or sets the preferred audio recording device.
        /// </summary>
        public string PreferredRecordingDevice
        {
            get { return _preferredRecordingDevice; }
            set { this.SetField(ref _preferredRecordingDevice, value, "VoiceSettings.PreferredRecordingDevice"); }
        }

        private string _preferredRecordingDeviceFingerprint;
        /// <summary>
        /// Gets or sets the fingerprint of the last preferred recording device.  
        /// This helps us detect when names are wrong due to aliasing. It is optional.
        /// </summary>
        public string PreferredRecordingDeviceFingerprint
        {
            get { return _preferredRecordingDeviceFingerprint; }
            set { this.SetField(ref _preferredRecordingDeviceFingerprint, value, "VoiceSettings.PreferredRecordingDeviceFingerprint"); }
        }

        private double _voiceThreshold;
        /// <summary>
        /// Gets or sets the microphone voice detection threshold.
        /// </summary>
        [MirroredProperty]
        public double VoiceThreshold
        {
            get { return _voiceThreshold; }
            set { this.SetField(ref _voiceThreshold, value, "VoiceSettings.VoiceThreshold"); }
        }

        private bool _voiceActivationEnabled;
        /// <summary>
        /// Gets or sets whether voice activation is enabled.
        /// </summary>
        [MirroredProperty]
        public bool VoiceActivationEnabled
        {
            get { return _voiceActivationEnabled; }
            set { this.SetField(ref _voiceActivationEnabled, value, "VoiceSettings.VoiceActivationEnabled"); }
        }

        private bool _autoAdjustVoiceActivationThreshold;
        /// <summary>
        /// Gets or sets whether we should automatically adjust the voice activation threshold.
        /// </summary>
        [MirroredProperty]
        public bool AutoAdjustVoiceActivationThreshold
        {
            get { return _autoAdjustVoiceActivationThreshold; }
            // The change name passed here differs from the property name, so listeners keyed on
            // the name must use "VoiceSettings.AutoAdjustVoiceActivation".
            set { this.SetField(ref _autoAdjustVoiceActivationThreshold, value, "VoiceSettings.AutoAdjustVoiceActivation"); }
        }

        /// <summary>
        /// Internal rather than private, so other code in the assembly can reach the binding
        /// without going through SetField and raising a change.
        /// </summary>
        internal KeyBinding _pushToTalkBinding;
        /// <summary>
        /// Gets or sets the push-to-talk key binding.
        /// </summary>
        public KeyBinding PushToTalkBinding
        {
            get { return _pushToTalkBinding; }
            set { this.SetField(ref _pushToTalkBinding, value, "VoiceSettings.PushToTalkBinding"); }
        }

        private bool _pushToMute;
        /// <summary>
        /// Gets or sets whether push-to-mute mode is enabled.
        /// </summary>
        [MirroredProperty]
        public bool PushToMute
        {
            get { return _pushToMute; }
            set { this.SetField(ref _pushToMute, value, "VoiceSettings.PushToMute"); }
        }

        private List<KeyBinding> _bindings;
        /// <summary>
        /// Gets or sets the user's key bindings.
        /// </summary>
        [Obsolete]
        public List<KeyBinding> Bindings
        {
            // Created lazily so callers never get null, but creating it this way bypasses SetField
            // and raises no change notification.
            get { return _bindings ?? (_bindings = new List<KeyBinding>()); }
            set { this.SetField(ref _bindings, value, "VoiceSettings.Bindings"); }
        }

        private string _displayName;
        /// <summary>
        /// Gets or sets the display name used for Dratavo Voice
        /// </summary>
        [Obsolete]
        public string DisplayName
        {
            get
            {
                // Set default display name for first time set (no longer needed since add-on can deliver this information.)
                if (string.IsNullOrWhiteSpace(_displayName) && ServiceProxy.Instance.IsConnected)
                {
                    // Written straight to the field, so this default is applied without raising a
                    // change notification.
                    _displayName = ServiceProxy.Instance.Username;
                }

                return _displayName;
            }

            set { this.SetField(ref _displayName, value, "VoiceSettings.DisplayName"); }
        }

        private bool _disableMatchedPrompts;
        /// <summary>
        /// Gets or sets whether matched prompts have been disabled.
        /// </summary>
        public bool DisableMatchedPrompts
        {
            get { return _disableMatchedPrompts; }
            // Also raises a change for EnableAutoMatching, because that computed property reads
            // this flag and has no setter of its own.
            set { this.SetField(ref _disableMatchedPrompts, value, "VoiceSettings.DisableMatchedPrompts", "VoiceSettings.EnableAutoMatching"); }
        }

        private bool _disableUnmatchedPrompts;
        /// <summary>
        /// Gets or sets whether unmatched prompts have been disabled.
        /// </summary>
        public bool DisableUnmatchedPrompts
        {
            get { return _disableUnmatchedPrompts; }
            // Raises EnableAutoMatching as well, for the same reason as DisableMatchedPrompts.
            set { this.SetField(ref _disableUnmatchedPrompts, value, "VoiceSettings.DisableUnmatchedPrompts", "VoiceSettings.EnableAutoMatching"); }
        }

        [MirroredProperty]
        public bool EnableAutoMatching
        {
            get
            {
                // Auto matching counts as on only when both prompt kinds are enabled; disabling
                // either one turns it off.
                if (this.DisableMatchedPrompts || this.DisableUnmatchedPrompts)
                {
                    return false;
                }

                return true;
            }
        }

        [MirroredMethod]
        public void SetEnableAutoMatching(bool value)
        {
            // The inverse of the value is written into both Disable flags, so EnableAutoMatching
            // reads back the value passed.
            this.DisableMatchedPrompts = !value;
            this.DisableUnmatchedPrompts = !value;
        }

        /// <summary>
        /// Never read or written in this class; EnableAutoMatching is derived from the two prompt
        /// flags instead.
        /// </summary>
        private bool _EnableAutoMatching;

        private int _lastAttemptedVoiceHostId;
        /// <summary>
        /// Gets or sets the last voice host we attempted to connect to.
        /// </summary>
        public int LastAttemptedHostId
        {
            get { return _lastAttemptedVoiceHostId; }
            set { this.SetField(ref _lastAttemptedVoiceHostId, value, "VoiceSettings.LastAttemptedHostId"); }
        }

        private int _preferredVoicePort;
        /// <summary>
        /// Gets or sets the first port used to try to connect to a voice host.
        /// </summary>
        public int PreferredVoicePort
        {
            get { return _preferredVoicePort; }
            set { this.SetField(ref _preferredVoicePort, value, "VoiceSettings.PreferredVoicePort"); }
        }

        private bool _autoBoostMicrophoneVolume;
        /// <summary>
        /// Gets whether or not the voice manager should boost microphone volume automatically.
        /// </summary>
        [MirroredProperty]
        public bool AutoBoostMicrophoneVolume
        {
            get { return _autoBoostMicrophoneVolume; }
            set { this.SetField(ref _autoBoostMicrophoneVolume, value, "VoiceSettings.AutoBoostMicrophoneVolume"); }
        }

        private int _voiceDeactivationDelayInMs;
        [MirroredProperty]
        public int VoiceDeactivationDelayInMs 
        {
            get { return _voiceDeactivationDelayInMs; }
            set { this.SetField(ref _voiceDeactivationDelayInMs, value, "VoiceSettings.VoiceDeactivationDelayInMs"); }
        }

        private bool _isVoiceToastEnabled;

        /// <summary>
        /// Gets or sets whether the voice toast should be displayed
        /// </summary>
        [MirroredProperty]
        public bool IsVoiceToastEnabled
        {
            get { return _isVoiceToastEnabled; }
            set { this.SetField(ref _isVoiceToastEnabled, value, "VoiceSettings.IsVoiceToastEnabled"); }
        }

        private WindowPosition _toastWindowPosition;
        public WindowPosition ToastWindowPosition
        {
            get
            {
                // Lazily creates a 0,0 position, which WindowPosition.IsDefault treats as not yet
                // placed; no change is raised for it.
                return _toastWindowPosition ?? (_toastWindowPosition = new WindowPosition());
            }

            set
            {
                this.SetField(ref _toastWindowPosition, value, "VoiceSettings.ToastWindowPosition");
            }
        }

        /// <summary>
        /// Null means no volume has been recorded yet, which is distinct from a stored 0.0.
        /// </summary>
        private float? _recordingVolume;
        /// <summary>
        /// Gets or sets the last known volume used for recording. Stored between 0.0 and 1.0.
        /// </summary>
        public float? RecordingVolume
        {
            get { return _recordingVolume; }
            set { this.SetField(ref _recordingVolume, value, "VoiceSettings.RecordingVolume"); }
        }

        private float? _playbackVolume;
        /// <summary>
        /// Gets or sets the last known volume used for playback. Stored between 0.0 and 1.0.
        /// </summary>
        public float? PlaybackVolume
        {
            get { return _playbackVolume; }
            set { this.SetField(ref _playbackVolume, value, "VoiceSettings.PlaybackVolume"); }
        }

        /// <summary>
        /// Kept apart from PlaybackVolume so the exact decibel level can be restored later.
        /// </summary>
        private float? _playbackVolumeDb;
        /// <summary>
        /// Gets or sets the last know volume in DB.
        /// Used to restore the last volume.
        /// </summary>
        public float? PlaybackVolumeDb
        {
            get { return _playbackVolumeDb; }
            set { this.SetField(ref _playbackVolumeDb, value, "VoiceSettings.PlaybackVolumeDb"); }
        }

        private bool _gainControlEnabled;
        /// <summary>
        /// Gets or sets whether the auto-adjust sound level is enabled.
        /// </summary>
        [MirroredProperty]
        public bool GainControlEnabled
        {
            get { return _gainControlEnabled; }
            set { this.SetField(ref _gainControlEnabled, value, "VoiceSettings.GainControlEnabled"); }
        }

        /// <summary>
        /// Readonly with no setter, so JSON loading must fill this existing instance; the Reuse
        /// setting below makes it do that.
        /// </summary>
        private readonly Dictionary<string, bool> _userHasChangedDeviceGainControl = new Dictionary<string, bool>();
        /// <summary>
        /// Reuse tells Json.NET to add entries into the existing dictionary instead of assigning a
        /// new one, which it could not do without a setter.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public IDictionary<string, bool> UserHasChangedDeviceGainControl
        {
            get { return _userHasChangedDeviceGainControl; }
        }

        private bool _legacyAudioMode;
        /// <summary>
        /// Gets or sets if legacy audio mode is being used.
        /// </summary>
        [MirroredProperty]
        public bool LegacyAudioMode
        {
            get { return _legacyAudioMode; }
            set { this.SetField(ref _legacyAudioMode, value, "VoiceSettings.LegacyAudioMode"); }
        }
    }
}
