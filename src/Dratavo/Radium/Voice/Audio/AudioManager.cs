using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using DratavoAudioManager;
using DratavoAudioManager.Common;
using DratavoAudioManager.Common.Interfaces;
using DratavoAudioManager.Common.Structures;
using DratavoAudioManager.CoreAudio.Interfaces;
using DratavoAudioManager.DratavoAudio.Interfaces;
using DratavoAudioManager.MediaFoundation;
using Dratavo.Logging;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Radium.Collections;
using Dratavo.Radium.Desktop.Models.AudioDevices;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Settings;
using Dratavo.Radium.Voice.Audio.Codecs;
using Dratavo.Radium.Voice.Audio.Presto;
using Dratavo.Radium.Voice.Audio.Providers;
using Dratavo.Radium.Voice.Audio.Wave;
using LagunaAudioDevices = Dratavo.Radium.Desktop.Laguna.AudioDevices;
using LagunaVoice = Dratavo.Radium.Desktop.Laguna.Voice;

namespace Dratavo.Radium.Voice.Audio
{
    /// <summary>
    /// The audio manager class is a singleton class
    /// providing and managing all `VoiceManager` related audio capabilities such as playback and recording.
    /// </summary>
    [MirroredSingleton]
    public class AudioManager : BaseClass, IDisposable
    {
        /// <summary>
        /// Logging category for logs produced by the audio manager.
        /// </summary>
        private static readonly LogCategory Log = new LogCategory("Audio") { BetaLevel = LogLevel.Info };

        /// <summary>
        /// Set while an `AudioManager` instance exists.
        /// </summary>
        private static bool InstanceExists;

        /// <summary>
        /// The single audio manager instance.
        /// </summary>
        private static readonly AudioManager s_Instance = new AudioManager("OpusCodec.BitratePreference");
        
        /// <summary>
        /// Possible tabs that can be opened using the `OpenControlPanel` method.
        /// </summary>
        public enum SoundControlPanelTabs
        {
            /// <summary>
            /// Open the `Playback`(`Output devices`) tab on the classic Windows sound control panel.
            /// </summary>
            Playback = 0,
            /// <summary>
            /// Open the `Recording`(`Input devices`) tab on the classic Windows sound control panel.
            /// </summary>
            Recording = 1,
        }
        
        /// <summary>
        /// Value of the `IsInitialized` property.
        /// </summary>
        private volatile bool m_IsInitialized;

        /// <summary>
        /// Is set to `true` once an instance of this `IDisposable` object is not used anymore.
        /// </summary>
        private bool m_IsDisposed;

        private readonly SmartLock m_LocalPlaybackAddLock = new SmartLock("LocalPlaybackAddLock", 100);
        private IAudioSource m_LocalNotificationsSource;
        private volatile bool m_PlayingSound;

        private readonly SmartLock OutputLock = new SmartLock("OutputLock", 1000);
        private IAudioOutputAdapter OutputAdapter;
        private bool m_LocalPlaybackActive;

        private readonly SmartLock RecordingLock = new SmartLock("RecordingLock", 1000);
        private IAudioInputAdapter InputAdapter;
        private bool m_LocalRecordingActive;

        private readonly string m_VoiceCodecName;
        private readonly Dictionary<string, NotificationSound> m_NotificationSounds;

        private bool m_IsPolling;
        private bool m_HasPlaybackDevices;
        private bool m_HasRecordingDevices;

        private readonly AudioDeviceManager m_AudioDeviceManager;
        private AudioDeviceInfo m_CurrentPlaybackDevice;
        private AudioDeviceInfo m_CurrentRecordingDevice;
        private KeyedItemObservableCollection<Guid, AudioDeviceInfo> m_RecordingDevices;
        private KeyedItemObservableCollection<Guid, AudioDeviceInfo> m_PlaybackDevices;

        private bool m_IsInGame;
        private bool m_PlaybackMuted;

        private readonly IVoiceCodec[] m_VoiceCodecs;
        private IVoiceCodec VoiceCodec;
        private WaveFormat VoiceCodecFormat;

        private readonly string[] SoundList = new string[]
        {
            "UIMessage",
            "UIJoin",
            "UILeave",
            "UIMute",
            "UIUnmute",
            "UICallIncoming",
            "UICallOutgoing",
            "UIDisconnect"
        };

        private bool m_HasPlatformSupport;

        private float m_PlaybackVolumeLevel;
        private SyncedVolumeController PlayingToVolume;
        private SyncedVolumeController RecordingToVolume;

        private readonly ConcurrentDictionary<string, bool> m_PlaybackConsumers = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, bool> m_RecordingConsumers = new ConcurrentDictionary<string, bool>();

        private float m_RecordingVolumeLevel;

        private readonly List<IAudioSource> m_SoundTracks = new List<IAudioSource>();

        private bool m_IsVoiceTransmitting;
        private SampleAggregator m_MaxSampleAggregator;
        private DateTime m_LastSensitivityAdjustmentDateTime = DateTime.UtcNow;
        private DateTime? m_VoiceActivatedButNotTransmittingDateTime = DateTime.UtcNow;
        private float m_LastVolumePeak;
        private DateTime m_LastTimeAboveThresholdDateTime = DateTime.UtcNow;

        private AudioHealthStatus m_AudioHealthStatus;
        private bool m_IsGainControlPrompting;
        private bool m_IsRepairing;
        private float? m_SoftMutedLevel;

        private int voiceEncoderBitrate = 56;
        private NoiseSuppression noiseSuppressionPreference = NoiseSuppression.High;
        private bool highPassFilterPreference = true;
        private bool echoCancellationPreference = true;

        private double? m_ManualVoiceActivationThreshold;

        /// <summary>
        /// Whether the audio adapters have been initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return m_IsInitialized; }
        }

        /// <summary>
        /// The single audio manager instance.
        /// </summary>
        public static AudioManager Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// Initializes the audio adapters with the configured codec.
        /// </summary>
        /// <returns>`true` if the initialization did not throw.</returns>
        public bool Initialize()
        {
            try
            {
                // `true` means only that starting and waiting on the setup task did not throw. The
                // adapters may still be missing.
                SetupCodec(m_VoiceCodecName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the device manager uses legacy audio.
        /// </summary>
        public bool IsLegacyAudio
        {
            get { return m_AudioDeviceManager.IsLegacyAudio; }
        }

        /// <summary>
        /// Initializes the audio manager in the constructor once a codec instance has been passed that
        /// we want to use with the audio manager.
        /// </summary>
        /// <param name="codecName">Voice codec such as `opus` or `speex` that we want to use with
        /// the `AudioManager`.</param>
        private AudioManager(string codecName = "opus")
        {
            // ***** INITIALIZE COLLECTIONS *****

            this.m_NotificationSounds = new Dictionary<string, NotificationSound>();
            this.m_RecordingDevices = new KeyedItemObservableCollection<Guid, AudioDeviceInfo>(p => p.DeviceGuid);
            this.m_PlaybackDevices = new KeyedItemObservableCollection<Guid, AudioDeviceInfo>(p => p.DeviceGuid);
            
            // ***** ENFORCE SINGLETON *****
            if (AudioManager.InstanceExists)
            {
                throw new Exception("Only one instance of AudioManager can exist at the same time.");
            }

            // Dispose clears this flag again, which is the only way another instance can be
            // constructed.
            AudioManager.InstanceExists = true;

            // ***** CODEC SETUP *****
            if (codecName != OpusCodec.CodecId)
            {
                this.m_VoiceCodecName = codecName;

                this.m_VoiceCodecs = new IVoiceCodec[]
                {
                     new OpusCodec(
                         16,
                         40d,
                         48000,
                         this.Bitrate,
                         true,
                         30,
                         "Opus",
                         "OpusCodec.BitratePreference"
                         ),
                };
            }

            // ***** INITIALIZE AUDIO MANAGER *****

            Log.Info("Audio Manager constructor start.");
            
            try
            {
                // Handlers are attached before Initialize so device notifications raised during
                // initialization are not lost.
                this.m_AudioDeviceManager = new AudioDeviceManager();

                // Listen for all new device notifications from Windows.
                this.m_AudioDeviceManager.DeviceAdded += this.AudioDeviceManager_DeviceAdded;
                this.m_AudioDeviceManager.DeviceRemoved += this.AudioDeviceManager_DeviceRemoved;
                this.m_AudioDeviceManager.DeviceStateChanged += this.AudioDeviceManager_DeviceStateChanged;
                this.m_AudioDeviceManager.DeviceDefaultChanged += this.AudioDeviceManager_DeviceDefaultChanged;

                this.m_AudioDeviceManager.Initialize();
                
                if (this.m_AudioDeviceManager.DefaultCaptureDevice == null)
                {
                    Log.Warn("No default audio devices detected for recording.");
                }

                if (this.m_AudioDeviceManager.DefaultRenderDevice == null)
                {
                    Log.Warn("No default audio devices detected for playback.");
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio Initialization Failed.");

                //if this happens we're pretty stuck
                return;
            }

            //cache devices for both recording and playback
            try
            {
                //cache the active recording devices
                List<AudioDeviceInfo> recordingDevices = m_AudioDeviceManager.GetActiveCaptureDevices().ToList();

                foreach (AudioDeviceInfo recordingDevice in recordingDevices)
                {
                    // The collections are keyed by DeviceGuid, so a second device with the same
                    // Guid is rejected and logged.
                    if (!this.m_RecordingDevices.TryAdd(recordingDevice))
                    {
                        Log.Warn("Unable to add recording device to recording devices collection.", recordingDevice);
                    }
                }

                Log.Info(recordingDevices.Count + " active recording devices found.",
                    new { Devices = recordingDevices.ToArray() });
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio Devices Initialization Failed (Recording).");
            }

            try
            {
                //cache the active playback devices
                List<AudioDeviceInfo> playbackDevices = m_AudioDeviceManager.GetActiveRenderDevices().ToList();

                foreach (AudioDeviceInfo playbackDevice in playbackDevices)
                {
                    if (!this.m_PlaybackDevices.TryAdd(playbackDevice))
                    {
                        Log.Warn("Unable to add playback device to playback devices collection.", playbackDevice);
                    }
                }

                Log.Info(playbackDevices.Count + " active playback devices found.", 
                    new { Devices = playbackDevices.ToArray() });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Audio Devices Initialization Failed (Playback).");
            }

            //Setup default recording and playback devices
            var recordingChecker = new DefaultOutputDeviceChecker(
                m_AudioDeviceManager,
                DeviceFlow.eCapture,
                "Recording",
                m_RecordingDevices,
                () => m_AudioDeviceManager.DefaultCaptureDevice,
                () => new AudioDevicePreference(
                    Desktop.Laguna.Config<string>(a => a.Settings.Voice.InputDevice.Device.Title, BaseSettings<VoiceSettings>.Instance.PreferredRecordingDevice, false),
                    Desktop.Laguna.Config<string>(a => a.Settings.Voice.InputDevice.Device.Guid, BaseSettings<VoiceSettings>.Instance.PreferredRecordingDeviceFingerprint, false)),
                () =>
                {
                    // The adapter is read under RecordingLock so the checker never sees it midway
                    // through replacement.
                    using (RecordingLock.Enter())
                    {
                        return (IAudioDeviceConsumer)InputAdapter;
                    }
                },
                SetDefaultRecordingDevice,
                () => CurrentRecordingDevice
                );

            var playbackChecker = new DefaultOutputDeviceChecker(
                m_AudioDeviceManager,
                DeviceFlow.eRender,
                "Playback",
                m_PlaybackDevices,
                () => m_AudioDeviceManager.DefaultRenderDevice,
                () => new AudioDevicePreference(
                    Desktop.Laguna.Config<string>(a => a.Settings.Voice.OutputDevice.Device.Title, BaseSettings<VoiceSettings>.Instance.PreferredPlaybackDevice, false),
                    Desktop.Laguna.Config<string>(a => a.Settings.Voice.OutputDevice.Device.Guid, BaseSettings<VoiceSettings>.Instance.PreferredPlaybackDeviceFingerprint, false)),
                () =>
                {
                    using (OutputLock.Enter())
                    {
                        return (IAudioDeviceConsumer)OutputAdapter;
                    }
                },
                SetDefaultPlaybackDevice,
                () => CurrentPlaybackDevice
                );
            // Registers both checkers so the static Playback and Recording accessors and device
            // lookup work from here on.
            DefaultOutputDeviceChecker.Init(recordingChecker, playbackChecker);
        }
        
        #region Device & Status events
        
        /// <summary>
        /// An event that is triggered when the user or the operating system sets up a new playback device,
        /// or resets the playback device on which the user is using for voice communication.
        /// </summary>
        public event EventHandler PlaybackDeviceReset;

        /// <summary>
        /// An event that is triggered when the user or the operating system sets up a new recording device,
        /// or resets the recording device on which the user is using for voice communication.
        /// </summary>
        public event EventHandler RecordingDeviceReset;

        /// <summary>
        /// An event that is triggered when the operating system changes default devices.
        /// </summary>
        /// <param name="sender">`AudioDeviceManager` instance.</param>
        /// <param name="e">(e.Source == AudioDeviceInfo)
        /// Audio device at which the event is triggered.
        /// </param>
        void AudioDeviceManager_DeviceDefaultChanged(object sender, ClientNotificationArgs e)
        {
            try
            {
                if (e.Source == null)
                {
                    return;
                }

                // Only changes to the communications role are acted on; console and multimedia
                // defaults are ignored.
                if (e.Source.Role != DeviceRole.eCommunications)
                {
                    // This is the role used by voice chat
                    return;
                }

                // A default change on a device that is not active is ignored.
                if (e.Source.State != DeviceState.Active)
                {
                    // Default device taking effect - in this context that means "active"
                    return;
                }
                
                switch(e.Source.Flow)
                {
                    case DeviceFlow.eRender:
                        // Checks are queued rather than run inline on the notification callback.
                        DefaultOutputDeviceChecker.Playback.QueuedCheck(e.Source);
                        break;
                    case DeviceFlow.eCapture:
                        DefaultOutputDeviceChecker.Recording.QueuedCheck(e.Source);
                        break;
                };

                LagunaAudioDevices.RaiseAudioDevicesChanged(AudioDevicesChangedReason.DeviceSettingsChangedByOperatingSystem);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Audio Manager exception while OnDeviceDefaultChanged.");
            }
        }

        /// <summary>
        /// An event that is triggered when the state of playback or recording device changes - between enabled and disabled.
        /// </summary>
        /// <param name="sender">`AudioDeviceManager` instance.</param>
        /// <param name="e">(e.Source == AudioDeviceInfo)
        /// Audio device at which the event is triggered.
        /// </param>
        void AudioDeviceManager_DeviceStateChanged(object sender, ClientNotificationArgs e)
        {
            try
            {
                // A null checker means the device matched neither flow's lookup, so the event is
                // ignored.
                DefaultOutputDeviceChecker checker = DefaultOutputDeviceChecker.VerifyDeviceFromLookup(e.Source);
                if (checker == null)
                {
                    return;
                }

                Log.Info((e.Source.Flow == DeviceFlow.eCapture ? "Recording" : "Playback") + " device state has been changed.", e.Source);

                // Any state other than Active, such as disabled or unplugged, is handled the same
                // as a removal.
                if (e.Source.State == DeviceState.Active)
                {
                    checker.DeviceStateActive(e.Source);
                }
                else
                {
                    checker.DeviceRemoved(e.Source);
                }

                LagunaAudioDevices.RaiseAudioDevicesChanged(AudioDevicesChangedReason.DeviceSettingsChangedByOperatingSystem);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio Manager exception while OnDeviceStateChanged in CRAudioClient.");
            }
        }
        
        /// <summary>
        /// An event that is triggered when the active playback or recording device has been removed by the operating system.
        /// </summary>
        /// <param name="sender">`AudioDeviceManager` instance.</param>
        /// <param name="e">(e.Source == AudioDeviceInfo)
        /// Audio device at which the event is triggered.
        /// </param>
        void AudioDeviceManager_DeviceRemoved(object sender, ClientNotificationArgs e)
        {
            try
            {
                DefaultOutputDeviceChecker checker = DefaultOutputDeviceChecker.VerifyDeviceFromLookup(e.Source);
                if (checker == null)
                {
                    return;
                }
                
                Log.Info("Device removed.", e.Source);

                checker.DeviceRemoved(e.Source);

                LagunaAudioDevices.RaiseAudioDevicesChanged(AudioDevicesChangedReason.DeviceRemovedByOperatingSystem);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Audio Manager exception while OnDeviceRemoved in CRAudioClient.");
            }
        }

        /// <summary>
        /// An event that is triggered when a new playback or recording device has been added by the operating system.
        /// </summary>
        /// <param name="sender">`AudioDeviceManager` instance.</param>
        /// <param name="e">(e.Source == AudioDeviceInfo)
        /// Audio device at which the event is triggered.
        /// </param>
        void AudioDeviceManager_DeviceAdded(object sender, ClientNotificationArgs e)
        {
            try
            {
                DefaultOutputDeviceChecker checker = DefaultOutputDeviceChecker.VerifyDeviceFromLookup(e.Source);
                if (checker == null)
                {
                    return;
                }
                
                Log.Info("Device added.", e.Source);

                // An added device goes down the same path as one that becomes active.
                checker.DeviceStateActive(e.Source);
                
                LagunaAudioDevices.RaiseAudioDevicesChanged(AudioDevicesChangedReason.DeviceAddedByOperatingSystem);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio Manager exception while OnDeviceAdded.");
            }
        }
        #endregion

        #region Device Polling

        /// <summary>
        /// Used to enable recording and playback device polling - sets the `PollForDevices` boolean to `true`
        /// and runs the `DevicePollTask`.
        /// </summary>
        [MirroredMethod]
        public void StartDevicePolling()
        {
            // This guard is a plain bool, so it does not stop two threads that start polling at
            // the same moment from both starting a loop.
            if (m_IsPolling)
            {
                Log.Info("Polling is already active, did not start polling tasks.");
                return;
            }
            
            // The loop exits on its next one-second check after StopDevicePolling clears this
            // flag.
            m_IsPolling = true;
            ThreadEx.TryRun("AudioManager device poll task", DevicePollTask, ThreadPriority.Normal);
        }

        /// <summary>
        /// Used to disable recording and playback device polling - sets the `PollForDevices` boolean to `false`.
        /// </summary>
        [MirroredMethod]
        public void StopDevicePolling()
        {
            m_IsPolling = false;
        }

        /// <summary>
        /// Runs a task periodically that polls for devices if `PollForDevices` is set to `true`
        /// until `PollForDevices` is set to `false`.
        /// </summary>
        private void DevicePollTask()
        {
            while (m_IsPolling)
            {
                try
                {
                    HasPlaybackDevices = PlaybackDevices.Count > 0;
                    HasRecordingDevices = RecordingDevices.Count > 0;
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Error in audio device polling.");
                }

                // Device availability is refreshed once per second.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Convenience wrapper for testing playback.
        /// </summary>
        [MirroredMethod]
        public void TestPlayback()
        {
            PlaySoundAsync("UIJoin", false);
        }

        #region Device properties
        
        /// <summary>
        /// Does voice chat have playback devices available or not?
        /// </summary>
        [MirroredProperty]
        public bool HasPlaybackDevices
        {
            get { return m_HasPlaybackDevices; }
            set { SetField(ref m_HasPlaybackDevices, value); }
        }

        /// <summary>
        /// Does voice chat have recording devices available or not?
        /// </summary>
        [MirroredProperty]
        public bool HasRecordingDevices
        {
            get { return m_HasRecordingDevices; }
            set { SetField(ref m_HasRecordingDevices, value); }
        }
        
        /// <summary>
        /// Gets and sets the current playback device.
        /// </summary>
        [MirroredProperty]
        public AudioDeviceInfo CurrentPlaybackDevice
        {
            get { return m_CurrentPlaybackDevice; }
            set { SetField(ref m_CurrentPlaybackDevice, value); }
        }

        /// <summary>
        /// Gets and sets the current recording device.
        /// </summary>
        [MirroredProperty]
        public AudioDeviceInfo CurrentRecordingDevice
        {
            get { return m_CurrentRecordingDevice; }
            set { SetField(ref m_CurrentRecordingDevice, value); }
        }
        
        /// <summary>
        /// Gets and sets the devices that can be used for recording.
        /// </summary>
        [MirroredProperty]
        public KeyedItemObservableCollection<Guid, AudioDeviceInfo> RecordingDevices
        {
            get { return m_RecordingDevices; }
            set { SetField(ref m_RecordingDevices, value); }
        }

        /// <summary>
        /// Gets and sets the devices that can be used for playback.
        /// </summary>
        [MirroredProperty]
        public KeyedItemObservableCollection<Guid, AudioDeviceInfo> PlaybackDevices
        {
            get { return m_PlaybackDevices; }
            set { SetField(ref m_PlaybackDevices, value); }
        }

        /// <summary>
        /// Default windows communications device exposed by the `AudioDeviceManager` instance connected
        /// to the `AudioManager` instance.
        /// </summary>
        public AudioDeviceInfo DefaultRecordingDevice { get { return m_AudioDeviceManager.DefaultCaptureDevice; } }

        /// <summary>
        /// Default windows communications device exposed by the `AudioDeviceManager` instance connected
        /// to the `AudioManager` instance.
        /// </summary>
        public AudioDeviceInfo DefaultPlaybackDevice { get { return m_AudioDeviceManager.DefaultRenderDevice; } }
        #endregion

        /// <summary>
        /// Opens the local Windows sound control panel.
        /// </summary>
        /// <param name="tab">`Playback`(Tab/Page number `0`) or `Recording`(tab/page number `1`).</param>
        public void OpenControlPanel(SoundControlPanelTabs tab)
        {
            try
            {
                var pi = new ProcessStartInfo("control")
                {
                    Arguments = $"/name Microsoft.Sound /page {(int)tab}",
                    UseShellExecute = true
                };

                Process.Start(pi);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        #endregion

        #region Voice Chat Playback

        /// <summary>
        /// Retrieves a notification audio sound from the assembly resources.
        /// </summary>
        /// <param name="name">Name of the file here.</param>
        /// <param name="customFolder">Path to the notification sounds, Example "Dratavo.Radium".</param>
        /// <returns>Wave audio file converted to a notification sound type.</returns>
        private NotificationSound GetNotificationSoundFromAssembly(string name, string customFolder = null)
        {
            Assembly assembly = typeof(AudioManager).Assembly;
            // For UIJoin with no custom folder, the resource name is
            // "Dratavo.Radium.Resources.NotificationSounds.UIJoin.wav".
            string path = (customFolder ?? "Dratavo.Radium.Resources") + ".NotificationSounds." + name + ".wav";

            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    // A missing resource gives null so the caller can try the alternative folder.
                    // A wrong format throws instead.
                    return null;
                }

                using (var reader = new WaveFileReader(stream))
                {
                    // Sounds are copied as raw bytes into a voice-format source, so any other rate
                    // or bit depth would play at the wrong speed or pitch.
                    if (reader.WaveFormat.SampleRate != 48000 ||
                        reader.WaveFormat.BitsPerSample != 16)
                    {
                        throw new Exception("Notification sounds must be 48kHz 16-bit.");
                    }

                    // The whole sound is buffered in memory. The cast limits a sound to under 2
                    // GB.
                    var data = new byte[reader.Length];
                    reader.Read(data, 0, (int)reader.Length);
                    
                    var result = new NotificationSound();
                    result.Data = data;
                    result.Duration = reader.TotalTime;
                    
                    return result;
                }
            }
        }

        /// <summary>
        /// Plays a sound in a background task without interrupting the main
        /// thread execution.
        /// </summary>
        /// <param name="name">Name of the sound from resources.</param>
        /// <param name="isNotification">Is this a notification sound.</param>
        public void PlaySoundAsync(string name, bool isNotification = true)
        {
            // Runs on a worker task because PlaySound blocks for the sound's duration.
            TaskEx.TryRun(() => PlaySound(name, isNotification));
        }

        /// <summary>
        /// Gets and sets whether the client is in-game or not.
        /// </summary>
        public bool IsInGame
        {
            get { return m_IsInGame; }
            set { SetField(ref m_IsInGame, value); }
        }

        /// <summary>
        /// Gets and sets whether playback is muted or not.
        /// </summary>
        public bool PlaybackMuted
        {
            get { return m_PlaybackMuted; }
            set
            {
                SetField(ref m_PlaybackMuted, value);
                using (OutputLock.Enter())
                {
                    if(OutputAdapter != null)
                    {
                        OutputAdapter.PlaybackMuted = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Plays notification voice chat sounds.
        /// </summary>
        /// <param name="name">Name of the notification sound that should be played (example: "UIJoin").</param>
        /// <param name="isNotification">Is this a notification sound.</param>
        public void PlaySound(string name, bool isNotification = true)
        {
            bool pausePlayback = false;
            bool playedSound = false;

            // Each early return leaves both flags false, so the finally block does nothing for
            // skipped sounds.
            try
            {
                // Don't play if streamer mode is on and fully muted is set.
                if (Desktop.Laguna.Config<bool>(a => a.Settings.Privacy.StreamerMode.Enabled, false, false) && Desktop.Laguna.Config<bool>(a => a.Settings.Privacy.StreamerMode.Sounds, false, false))
                {
                    return;
                }

                // Don't play notification sounds if the notification sounds setting is disabled.
                if (isNotification && !Desktop.Laguna.Config<bool>(a => a.Settings.Notifications.NotificationSounds, false, false))
                {
                    return;
                }

                // Don't play notification sounds if:
                // - mute new notifications while ingame is set and
                // - the client is ingame.
                if (isNotification
                    && Desktop.Laguna.Config<bool>(a => a.Settings.Notifications.MuteNotificationSoundsWhileInGame, false, false)
                    && IsInGame)
                {
                    return;
                }

                // Our sound must exist.
                NotificationSound ns;
                // Only sounds loaded during initialization can play; an unknown name is ignored
                // silently.
                if (!m_NotificationSounds.TryGetValue(name, out ns))
                {
                    return;
                }

                // Do we even have a device to play to?
                var outputAdapter = OutputAdapter;
                // A muted or missing output skips the sound entirely rather than queueing it.
                if (outputAdapter == null || outputAdapter.IsMuted)
                {
                    return;
                }

                // OutputLock is taken before the notification lock, matching the order used when
                // the playback adapter is reset.
                using(OutputLock.Enter())
                using(m_LocalPlaybackAddLock.Enter())
                {
                    m_PlayingSound = true;
                    pausePlayback = true;

                    // One notification source is shared by all sounds and created lazily. It is
                    // disposed whenever playback notifications are unhandled.
                    if (m_LocalNotificationsSource == null)
                    {
                        m_LocalNotificationsSource = this.GetNewAudioSource(null);
                        if(m_LocalNotificationsSource == null)
                        {
                            return;
                        }
                    }

                    // Samples are appended to the shared buffer, so overlapping sounds play one
                    // after another rather than being mixed.
                    m_LocalNotificationsSource.AddSamples(ns.Data, 0, ns.Data.Length);
                }

                Log.Debug("Playing Sound", new { Sound = name });
                // The consumer name includes the sound name. Two overlapping plays of the same
                // sound share one entry, and the first to finish releases it.
                this.StartPlayback("Audio Notification: " + name);
                playedSound = true;
                // Blocks for the clip length so the consumer holds playback open until the sound
                // has been heard.
                Thread.Sleep(ns.Duration);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                if(pausePlayback)
                {
                    using(m_LocalPlaybackAddLock.Enter())
                    {
                        m_PlayingSound = false;
                    }
                }

                // StopPlayback is called only if StartPlayback was reached. This keeps the
                // consumer count matched to this call.
                if (playedSound)
                {
                    this.StopPlayback("Audio Notification: " + name);
                }
            }
        }

        /// <summary>
        /// The voice activation level that users should start talking around to start voice chat.
        /// </summary>
        public double VoiceActivationLevel
        {
            get
            {
                if (Desktop.Laguna.Config<bool>(a => a.Settings.Voice.VoiceActivation.AutoAdjust, BaseSettings<VoiceSettings>.Instance.AutoAdjustVoiceActivationThreshold, false))
                {
                    // With AutoAdjust on, the threshold lives in memory. It is seeded once from
                    // the ActivationLevel setting or VoiceSettings.VoiceThreshold, and later
                    // setter calls change only this cache.
                    if (m_ManualVoiceActivationThreshold == null)
                    {
                        m_ManualVoiceActivationThreshold = Desktop.Laguna.Config<double>(a => a.Settings.Voice.VoiceActivation.ActivationLevel, BaseSettings<VoiceSettings>.Instance.VoiceThreshold, false);
                    }

                    return m_ManualVoiceActivationThreshold.Value;
                }
                else
                {
                    // With AutoAdjust off, the stored setting is read on every access. Values
                    // written through the setter are kept but not returned until AutoAdjust is
                    // turned on.
                    return Desktop.Laguna.Config<double>(a => a.Settings.Voice.VoiceActivation.ActivationLevel, BaseSettings<VoiceSettings>.Instance.VoiceThreshold, false);
                }
            }
            set
            {
                // Only the in-memory value is set. Nothing written here reaches the settings
                // store.
                m_ManualVoiceActivationThreshold = value;
            }
        }
        #endregion
        
        #region Platform Initialization

        /// <summary>
        /// Initialize the audio manager when a voice channel is connected.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void SetupCodec(string codecName)
        {
            // Adapter setup runs on a worker task and is waited on for at most 10 seconds. The
            // wait result is not checked, so a slow setup can still be running when this returns.
            var initTask = TaskEx.TryRun(() => InitializeAudioAdapters(codecName));
            initTask.Wait(10000);
        }

        /// <summary>
        /// Safe platform checking method
        /// NOTE: This only exists as a temporary solution until we can find an
        ///       Operating System independent method for availability checking
        /// </summary>
        private bool PlatformSupportsResampling(AudioDeviceInfo outputDevice)
        {
            if (m_AudioDeviceManager.IsLegacyAudio)
            {
                return true;
            }

            bool ResampleSupported = false;
            try
            {
                ResampleSupported = MFResampler.Validate();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Resampling Validation Check Failed");
                ResampleSupported = false;
            }
            if (!ResampleSupported)
            {
                Log.Warn("Resample unsupported, disabling audio to prevent CLR crash");
                return true;
            }
            return outputDevice == null && m_HasPlatformSupport;
        }

        /// <summary>
        /// Selects the voice codec, loads the notification sounds and sets up the
        /// preferred playback and recording devices.
        /// </summary>
        private void InitializeAudioAdapters(string codecName)
        {
            Log.Info("Audio Initialize.");

            try
            {
                // The Opus id selects no managed codec, and the format then falls back to 48 kHz,
                // 16-bit mono.
                if (codecName == OpusCodec.CodecId)
                {
                    VoiceCodec = null;
                }
                else
                {
                    // Relies on m_VoiceCodecs, which the constructor fills only when its codec
                    // name differs from OpusCodec.CodecId.
                    VoiceCodec = m_VoiceCodecs.FirstOrDefault(p => p.Id == codecName);
                }
                VoiceCodecFormat = VoiceCodec == null
                    ? new WaveFormat(48000, 16, 1)
                    : VoiceCodec.RecordFormat;

                //Loads and parses notification sounds
                foreach (string sound in SoundList)
                {
                    NotificationSound ns = GetNotificationSoundFromAssembly(sound);
                    if (ns == null)
                    {
                        // The second attempt uses the prefix
                        // "Dratavo.Radium.NotificationSounds.".
                        ns = GetNotificationSoundFromAssembly(sound, "Dratavo.Radium");
                    }

                    // The first successful load wins. Re-running initialization keeps the earlier
                    // sounds rather than reloading them.
                    if (ns != null && !m_NotificationSounds.ContainsKey(sound))
                    {
                        m_NotificationSounds.Add(sound, ns);
                    }
                }

                // Computed once with no device, then again for each playback device chosen below.
                m_HasPlatformSupport = PlatformSupportsResampling(null);

                AudioDeviceInfo outputDevice = DefaultOutputDeviceChecker.Playback.GetPreferredDevice();
                if (outputDevice != null)
                {
                    SetDefaultPlaybackDevice(outputDevice, false);
                }
                else
                {
                    Log.Warn("Default playback device checker has no preferred device available.");
                }
                
                // The aggregator reports a max/min pair every 400 samples. At the mono 48 kHz
                // default format, that is about every 8.3 ms.
                m_MaxSampleAggregator = new SampleAggregator
                {
                    NotificationCount = 400
                };
                
                // The peak handler is attached before the recording adapter is created below. This
                // means input buffers always reach a subscribed aggregator.
                m_MaxSampleAggregator.MaximumCalculated += this.HandlePeakVolumeReading;

                AudioDeviceInfo recordingDevice = DefaultOutputDeviceChecker.Recording.GetPreferredDevice();
                if (recordingDevice != null)
                {
                    SetDefaultRecordingDevice(recordingDevice, false);
                }
                else
                {
                    Log.Warn("Default recording device checker has no preferred device available.");
                }
                
                // Set before the event subscriptions below, so later device changes with restart
                // enabled are accepted from here on.
                m_IsInitialized = true;
                Log.Info("Audio Initialized.");

                // Each successful run of this method adds another pair of subscriptions. Repeated
                // lazy initialization from Start calls therefore repeats the handlers.
                VoiceManager.Instance.Connected += VoiceManager_Connected;
                VoiceManager.Instance.Disconnected += VoiceManager_Disconnected;

                LagunaAudioDevices.RaiseAudioDevicesChanged(AudioDevicesChangedReason.Initialized);
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // On failure both adapters are torn down, leaving the manager with no output or
                // input.
                this.ResetPlaybackAdapter();
                this.ResetRecordingAdapter();
            }
        }

        /// <summary>
        /// Handle the resetting of the voice chat playback device when it is being disposed.
        /// </summary>
        private void ResetPlaybackAdapter()
        {
            try
            {
                // Listeners are notified before the adapter is torn down.
                var playbackDeviceReset = this.PlaybackDeviceReset;
                if (playbackDeviceReset != null)
                {
                    this.PlaybackDeviceReset(this, EventArgs.Empty);
                }

                using (OutputLock.Enter())
                {
                    Log.Info("Stopped playback adapter.");

                    m_LocalPlaybackActive = false;
                    
                    // Notification and sound-track sources belong to the current adapter, so they
                    // are released before it is disposed.
                    UnhandlePlaybackNotifications();
                    ResetSliders();

                    if (OutputAdapter != null)
                    {
                        OutputAdapter.PlaybackStopped -= this.OnPlaybackStopped;
                        OutputAdapter.Dispose();
                        OutputAdapter = null;
                        PlaybackVolume = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                // On failure the reference is dropped even if Dispose did not finish, so the next
                // setup starts fresh.
                m_LocalPlaybackActive = false;
                OutputAdapter = null;
            }
        }
        
        /// <summary>
        /// Sets up a new default playback device.
        /// </summary>
        private void SetDefaultPlaybackDevice(AudioDeviceInfo deviceInfo, bool restartVoiceChat = true)
        {
            //Nothing to do when no devices are available in the operating system.
            if (!IsInitialized & restartVoiceChat)
            {
                Log.Warn("Cannot change audio device before audio has been initialized.");
                return;
            }

            try
            {
                // Recomputed on every device change, and passed to the new adapter below.
                m_HasPlatformSupport = PlatformSupportsResampling(deviceInfo);

                if (deviceInfo == null)
                {
                    Log.Warn("No default playback device detected.");

                    //We don't want the defaults set
                    return;
                }

                Log.Info("Playback Device changed", deviceInfo);
                // The current device is published before the adapter is built, so it stays updated
                // even if construction fails.
                CurrentPlaybackDevice = deviceInfo;
                
                //Initialize playback adapter
                using (OutputLock.Enter())
                {
                    //Reset the output adapter
                    if (OutputAdapter != null)
                    {
                        // The old adapter is torn down, including its notification and sound
                        // tracks, before the replacement is created.
                        ResetPlaybackAdapter();
                    }

                    // With auto adjust on, every playback device change returns the activation
                    // threshold to its default and announces it.
                    if (Desktop.Laguna.Config<bool>(a => a.Settings.Voice.VoiceActivation.AutoAdjust, BaseSettings<VoiceSettings>.Instance.AutoAdjustVoiceActivationThreshold, false))
                    {
                        this.VoiceActivationLevel = AudioConstants.DefaultVoiceActivationThreshold;
                        
                        LagunaVoice.RaiseVoiceActivationLevelUpdated(AudioConstants.DefaultVoiceActivationThreshold, false);
                    }

                    OutputAdapter = new PrestoAudioOutputAdapter(
                        VoiceCodecFormat,
                        m_AudioDeviceManager,
                        deviceInfo,
                        m_HasPlatformSupport
                        );

                    this.OutputAdapter.PlaybackStopped += this.OnPlaybackStopped;
                    // Going through the property wraps the controller and updates
                    // PlaybackVolumeLevel.
                    PlaybackVolume = this.OutputAdapter.VolumeController;

                    // A mute set earlier survives the device swap by being re-applied to the new
                    // adapter.
                    if (this.PlaybackMuted)
                    {
                        Log.Info("Soft-muted recording device on setup. Restoring...");
                        OutputAdapter.PlaybackMuted = true;
                    }

                    // Playback restarts only if some consumer still holds it open. Passing null
                    // starts the device without adding a consumer.
                    if (restartVoiceChat && m_PlaybackConsumers.Count > 0)
                    {
                        StartPlayback(null);
                        RestoreSliders();
                    }
                }

                LagunaAudioDevices.RaiseAudioDevicesChanged(AudioDevicesChangedReason.DeviceSettingsChangedByOperatingSystem);

                Log.Info("Audio manager default playback device reset complete.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Audio manager default playback device reset failed.");

                // The adapter reference is cleared without disposing it.
                OutputAdapter = null;

                try
                {
                    PlaybackVolume = null;
                }
                catch (Exception volumeResetEx)
                {
                    Log.Error(volumeResetEx);
                }
            }
        }

        /// <summary>
        /// Starts playback for voice chat once it's ready/fully initialized.
        /// </summary>
        /// <param name="consumerName">Source that wants to start voice playback.</param>
        [MirroredMethod]
        public void StartPlayback(string consumerName)
        {
            try
            {
                // A null name starts playback without registering a consumer, as device-change
                // restarts do.
                if (consumerName != null)
                {
                    AddConsumer(consumerName, m_PlaybackConsumers);                   
                }

                // The first Start call can trigger full initialization, on the caller's thread and
                // outside the lock.
                if (OutputAdapter == null)
                {
                    Log.Warn("Attempted to start Playback before it is set up.");
                    InitializeAudioAdapters(m_VoiceCodecName);
                }

                using(OutputLock.Enter())
                {
                    if (OutputAdapter == null)
                    {
                        Log.Warn("Attempted to start Playback but adapter doesn't exist.");
                        return;
                    }
                    // The active flag and volume restore happen only when the adapter reports it
                    // started.
                    if (OutputAdapter.StartPlayback(consumerName))
                    {
                        m_LocalPlaybackActive = true;
                        RestoreSliders();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Audio manager playback error.");
            }
        }

        /// <summary>
        /// Reset voice chat buffers - good for reset between sounds in the same
        /// audio track.
        /// </summary>
        private void ResetTrackBuffers()
        {
            try
            {
                using (m_LocalPlaybackAddLock.Enter())
                {
                    if (m_LocalNotificationsSource != null)
                    {
                        m_LocalNotificationsSource.ResetBuffer();
                    }
                }

                // Iterated without a lock, so it relies on no source being added during the reset.
                foreach (var track in m_SoundTracks)
                {
                    track.ResetBuffer();
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager failed to reset track buffers.");
            }
        }

        /// <summary>
        /// Stops voice chat playback from a given source (which is kind of contained in a list).
        /// </summary>
        /// <param name="consumerName">Source that wants to stop voice playback - like a ViewModel</param>
        [MirroredMethod]
        public void StopPlayback(string consumerName)
        {
            try
            {
                // Consumers are tracked by name, so the device closes only after the last distinct
                // name leaves. Stopping an unknown name just re-checks the count.
                RemoveConsumer(consumerName, m_PlaybackConsumers);

                if (m_PlaybackConsumers.Count > 0)
                {
                    Log.Debug("Audio manager keeping playback open, requests:", m_PlaybackConsumers);
                    return;
                }

                using (OutputLock.Enter())
                {
                    Log.Debug("Audio manager closing playback.");
                    // The adapter is stopped only if this manager started it. Notification sources
                    // are released only when the adapter confirms the stop.
                    if(m_LocalPlaybackActive)
                    {
                        if (this.OutputAdapter.StopPlayback(consumerName))
                        {
                            UnhandlePlaybackNotifications();
                            m_LocalPlaybackActive = false;
                        }
                    }
                }

                // Buffers are cleared even when the device did not stop, so leftover audio is not
                // replayed on the next start.
                ResetTrackBuffers();
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager playback error.");
            }
        }
        #endregion

        /// <summary>
        /// Handles the sound adapter stop event.
        /// </summary>
        /// <param name="sender">CRAudioClient.</param>
        /// <param name="e">`(e.Exception == null)`
        /// Exception that is triggered.
        /// </param>
        void OnPlaybackStopped(object sender, SoundStoppedEventArgs e)
        {
            try
            {
                DefaultOutputDeviceChecker.Playback.DeviceStopped(e);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager failed to handle stopped playback.");
            }
        }

        #region Platform Recording

        /// <summary>
        /// Handle the resetting of the voice chat recording device when it is being disposed.
        /// </summary>
        private void ResetRecordingAdapter()
        {
            try
            {
                var recordingDeviceReset = this.RecordingDeviceReset;
                if (recordingDeviceReset != null)
                {
                    this.RecordingDeviceReset(this, EventArgs.Empty);
                }

                using (RecordingLock.Enter())
                {
                    Log.Info("Stopped recording adapter.");

                    m_LocalRecordingActive = false;
                    // The mic is set back to the level saved in RestoreMicLevel before the adapter
                    // goes away.
                    ResetMicSlider();

                    if (InputAdapter != null)
                    {
                        InputAdapter.RecordingStopped -= this.OnRecordingStopped;
                        InputAdapter.Dispose();
                        InputAdapter = null;
                        RecordingVolume = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                m_LocalRecordingActive = false;
                this.InputAdapter = null;
            }
        }
        
        /// <summary>
        /// Event that triggers when a new recording device should become default.
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="restartVoiceChat"></param>
        private void SetDefaultRecordingDevice(AudioDeviceInfo deviceInfo, bool restartVoiceChat = true)
        {
            //Nothing to do when no devices are available in the operating system.
            if(!IsInitialized & restartVoiceChat)
            {
                Log.Warn("Cannot change audio device before audio has been initialized.");
                return;
            }
            
            try
            {
                using (RecordingLock.Enter())
                {
                    //Reset the input adapter
                    if(this.InputAdapter != null)
                    {
                        // After the reset, InputAdapter is null unless the reset failed. The check
                        // further down relies on that.
                        ResetRecordingAdapter();
                    }
                    
                    //We don't want the defaults set since these are just "UI" changes at this point.
                    if (deviceInfo == null)
                    {
                        // With no device, the old adapter is already gone and recording stays
                        // unavailable until a device arrives.
                        Log.Warn("No default record device detected.");
                        return;
                    }

                    PlatformSupportsResampling(null);

                    Log.Info("Recording Device changed", new { Device = deviceInfo });

                    this.CurrentRecordingDevice = deviceInfo;
                    
                    // Still set only when the reset above failed. The device properties are
                    // updated, but no second adapter is created.
                    if (this.InputAdapter != null)
                    {
                        Log.Warn("Failed to reset recording adapter, but updated device properties.");
                        return;
                    }

                    // Encoded data goes to TransmitRecordBuffer, and raw buffers go to
                    // ProcessInputBuffer for level metering and DataAvailable.
                    this.InputAdapter = new PrestoAudioInputAdapter(
                        this.VoiceCodecFormat,
                        deviceInfo,
                        this.m_AudioDeviceManager,
                        this.TransmitRecordBuffer,
                        this.ProcessInputBuffer,
                        this.m_HasPlatformSupport
                        );

                    this.InputAdapter.RecordingStopped += this.OnRecordingStopped;
                    this.RecordingVolume = this.InputAdapter.VolumeController;

                    // Recording restarts after a device change only if a consumer still holds it.
                    if (restartVoiceChat && m_RecordingConsumers.Count > 0)
                    {
                        StartRecording(null);
                        RestoreMicLevel();
                    }
                }

                LagunaAudioDevices.RaiseAudioDevicesChanged(AudioDevicesChangedReason.DeviceSettingsChangedByOperatingSystem);

                Log.Info("Audio manager default recording device reset complete.");
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager default recording device reset failed.");

                this.InputAdapter = null;

                try
                {
                    this.RecordingVolume = null;
                }
                catch (Exception volumeResetEx)
                {
                    Log.Error(volumeResetEx);
                }
            }
        }

        /// <summary>
        /// Reset recording device to current operating system's default device.
        /// </summary>
        public void ResetRecordingDevice()
        {
            DefaultOutputDeviceChecker.Recording.ResetDefaultDevice(false);
        }

        /// <summary>
        /// Reset playback device to current operating system's default device.
        /// </summary>
        public void ResetPlaybackDevice()
        {
            DefaultOutputDeviceChecker.Playback.ResetDefaultDevice(false);
        }

        /// <summary>
        /// This function is used to safely change a device without the need for an exception to occur.
        /// </summary>
        /// <param name="deviceInfo">AudioDeviceInfo for the input or output device</param>
        [MirroredMethod]
        public void TryChangeDevice(AudioDeviceInfo deviceInfo)
        {
            try
            {
                ChangeDevice(deviceInfo);
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to change device.");
            }
        }

        /// <summary>
        /// This function is used to change the default device.
        /// </summary>
        /// <param name="deviceInfo"></param>
        public void ChangeDevice(AudioDeviceInfo deviceInfo)
        {
            // Picks the playback or recording checker by the device itself. A device that matches
            // neither makes this throw, which TryChangeDevice logs.
            DefaultOutputDeviceChecker.VerifyDeviceFromLookup(deviceInfo).SetDefaultCheck(deviceInfo, true);
        }

        /// <summary>
        /// Reinitializes the playback and capture device.
        /// </summary>
        public void ResetLegacyMode()
        {
            try
            {
                if (CurrentPlaybackDevice != null)
                {
                    // Passing the current devices rebuilds both adapters in place with restart
                    // enabled.
                    SetDefaultPlaybackDevice(CurrentPlaybackDevice);
                }
                if (CurrentRecordingDevice != null)
                {
                    SetDefaultRecordingDevice(CurrentRecordingDevice);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "AudioManager.ResetLegacyMode failed.");
            }
        }
        
        /// <summary>
        /// Starts recording for voice chat once it's ready/fully initialized.
        /// </summary>
        /// <param name="consumerName">Source that wants to start voice recording</param>
        [MirroredMethod]
        public void StartRecording(string consumerName)
        {
            try
            {
                if (consumerName != null)
                {
                    AddConsumer(consumerName, m_RecordingConsumers);
                }

                if (InputAdapter == null)
                {
                    Log.Warn("Attempted to start recording before it is set up.");
                    InitializeAudioAdapters(m_VoiceCodecName);
                }

                using (RecordingLock.Enter())
                {
                    if (InputAdapter == null)
                    {
                        Log.Warn("Attempted to start recording but adapter doesn't exist.");
                        return;
                    }

                    // An adapter that is already recording is left alone, so repeat calls do not
                    // restore the mic level again.
                    if (!InputAdapter.DeviceIsActive)
                    {
                        Log.Debug("Audio manager opening recording for " + consumerName);
                        InputAdapter.StartRecording();
                        m_LocalRecordingActive = true;
                        RestoreMicLevel();
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager recording error.");
            }
        }
        #endregion

        #region Recording/Capture callback - called from AudioInputAdapter
        
        /// <summary>
        /// The echo capture latency.
        /// </summary>
        public int EchoCaptureLatency { get; private set; }

        /// <summary>
        /// Handles the audio recording stop event.
        /// </summary>
        /// <param name="sender">CRAudioClient.</param>
        /// <param name="e">`(e.Exception == null)`
        /// Exception that is triggered.
        /// </param>
        void OnRecordingStopped(object sender, SoundStoppedEventArgs e)
        {
            try
            {
                DefaultOutputDeviceChecker.Recording.DeviceStopped(e);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager failed to handle stopped recording.");
            }
        }
        #region Events


        /// <summary>
        /// Container for catching the raw microphone buffer.
        /// </summary>
        public event EventHandler<WaveInEventArgs> DataAvailable;

        /// <summary>
        /// Forwards `DataAvailable` events.
        /// </summary>
        /// <param name="buffer">Raw microphone bytes.</param>
        private void RaiseDataAvailable(byte[] buffer)
        {
            // The event is read twice, so a handler removed between the check and the call can
            // still be invoked.
            if (DataAvailable != null)
            {
                DataAvailable(this, new WaveInEventArgs(buffer, buffer.Length));
            }
        }

        /// <summary>
        /// Used to determine whether the microphone level should be monitored or not.
        /// </summary>
        private bool PlayingIntoTheVoid
        {
            get { return m_LocalRecordingActive && !m_IsDisposed; }
        }

        /// <summary>
        /// Enables and disables automatic gain control.
        /// </summary>
        /// <param name="enabled">Should automatic gain control be enabled or not.</param>
        public void ToggleGainControl(bool enabled)
        {
            using (RecordingLock.Enter())
            {
                if (this.InputAdapter != null)
                {
                    this.InputAdapter.ToggleGainControl(enabled);
                }
            }
        }
        #endregion

        /// <summary>
        /// Forwards recorded voice data to the voice manager for transmission.
        /// </summary>
        /// <param name="sampleBuffer"></param>
        private void TransmitRecordBuffer(byte[] sampleBuffer)
        {
            VoiceManager.Instance.SendTransmitData(sampleBuffer);
        }

        /// <summary>
        /// Feeds raw microphone samples into the peak aggregator and runs `RaiseDataAvailable`.
        /// </summary>
        private void ProcessInputBuffer(byte[] buffer, int read, int length)
        {
            try
            {
                // Walks the buffer two bytes at a time, so each step reads one 16-bit sample and
                // `length` is a byte count. For example, a `length` of 960 yields 480 samples. An
                // odd `length` would make the last `ToInt16` read one byte past the range.
                for (int n = 0; n < length; n += 2)
                {
                    short sample = BitConverter.ToInt16(buffer, n);

                    // Scales the sample to roughly -1..1 by dividing by 32767. A raw -32768
                    // becomes about -1.00003, which is why the peak handler clamps to 1.
                    float sample32 = sample / 32767f;

                    m_MaxSampleAggregator.Add(sample32);
                }

                RaiseDataAvailable(buffer);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager failed to process input buffer.");
            }
        }

        #region Mic health

        void CheckHealth()
        {
            // Reads the adapter once without the lock, so a swap during this check affects only
            // the next reading.
            IAudioInputAdapter audioInputAdapter = InputAdapter;
            if (audioInputAdapter == null)
            {
                return;
            }

            // 0.005 is the bar for "any mic input". It is recorded even before voice chat
            // connects.
            if (this.CurrentInputLevel >= 0.005f)
            {
                audioInputAdapter.HasReceivedMicInput = true;
            }

            // Records only the first crossing. The marker stays set until transmission ends after
            // a second below half the threshold.
            if (this.CurrentInputLevel >= this.VoiceActivationLevel
                && !this.m_VoiceActivatedButNotTransmittingDateTime.HasValue)
            {
                this.m_VoiceActivatedButNotTransmittingDateTime = DateTime.UtcNow;
            }

            // Everything below needs a live voice connection. Before connecting, only the raw
            // input flag and the activation marker are updated.
            if (!VoiceManager.Instance.IsConnected)
            {
                return;
            }

            // These flags are latched true and never cleared here. Health checks read them as "has
            // ever happened on this adapter".
            if (this.CurrentInputLevel >= this.VoiceActivationLevel)
            {
                audioInputAdapter.HasReceivedActivationMicInput = true;
            }

            // 0.1 is the bar for loud input that the SubOptimalAudio health result relies on.
            if (this.CurrentInputLevel >= 0.1f)
            {
                audioInputAdapter.HasReceivedLoudMicInput = true;
            }

            // When voice activation is off (push to talk), any transmission this method started is
            // ended and no new one begins.
            if (!VoiceManager.Instance.UseVoiceActivation)
            {
                if (this.m_IsVoiceTransmitting)
                {
                    this.m_IsVoiceTransmitting = false;
                    VoiceManager.Instance.EndTransmit(true);
                }

                return;
            }

            // Any reading at or above the threshold renews the last-above time and calls Transmit
            // again, even while already transmitting.
            if (this.CurrentInputLevel >= this.VoiceActivationLevel)
            {
                this.m_LastTimeAboveThresholdDateTime = DateTime.UtcNow;
                this.m_IsVoiceTransmitting = true;
                VoiceManager.Instance.Transmit(true);
            }
            else if (this.m_IsVoiceTransmitting)
            {
                // This is hysteresis: transmission is held while level stays at or above half the
                // threshold. With a threshold of 0.04, a level of 0.025 keeps talking and 0.015
                // starts the release timer.
                if (this.CurrentInputLevel >= (.5 * this.VoiceActivationLevel))
                {
                    // We're still at half our threshold. This is to prevent muting and
                    // unmuting rapidly.
                    return;
                }

                // Transmission ends only after 1000 ms with no reading at the threshold and the
                // current reading under half of it.
                var delta = DateTime.UtcNow.Subtract(this.m_LastTimeAboveThresholdDateTime);
                if (delta.TotalMilliseconds >= 1000)
                {
                    this.m_IsVoiceTransmitting = false;
                    this.m_VoiceActivatedButNotTransmittingDateTime = null;

                    VoiceManager.Instance.EndTransmit(true);
                }
            }
        }

        /// <summary>
        /// Decrements the voice activation level to match the historical maximum
        /// volume.
        /// </summary>
        private void AdjustVoiceSensitivity()
        {
            if (!Desktop.Laguna.Config<bool>(a => a.Settings.Voice.VoiceActivation.AutoAdjust, false, false))
            {
                return;
            }

            if (!VoiceManager.Instance.IsConnected)
            {
                return;
            }

            if (VoiceManager.Instance.IsMuted)
            {
                return;
            }

            // Raising the historical maximum also moves both derived limits. The activation
            // ceiling is 10% of it and the noise floor is 1%, so a peak of 0.6 gives 0.06 and
            // 0.006.
            if (LastVolumePeak > AudioConstants.HistoricalMaximumVolume)
            {
                // These are static values on AudioConstants, so the learned maximum outlives
                // device changes until a disconnect resets it.
                AudioConstants.HistoricalMaximumVolume = LastVolumePeak;
                AudioConstants.MaximumVoiceActivationThreshold = AudioConstants.HistoricalMaximumVolume * .1f;
                AudioConstants.BackgroundNoiseThreshold = AudioConstants.HistoricalMaximumVolume * .01f;
            }

            // The maximum and limits above are updated on every reading. The threshold itself
            // moves at most once per 40 ms.
            if (DateTime.UtcNow.Subtract(this.m_LastSensitivityAdjustmentDateTime).TotalMilliseconds <= 40)
            {
                // Only run this at 40 ms intervals to avoid overclocking.
                return;
            }

            // Peaks under the noise floor never move the threshold. This keeps a quiet room from
            // dragging it down.
            if (LastVolumePeak < AudioConstants.BackgroundNoiseThreshold)
            {
                // We don't care about background noise for voice activation.
                return;
            }

            // This is true once level first crossed the threshold more than one second ago and the
            // marker has not been cleared. That marker is cleared only when voice-activated
            // transmission ends.
            var volumeDelta = this.m_VoiceActivatedButNotTransmittingDateTime.HasValue
                && DateTime.UtcNow.Subtract(this.m_VoiceActivatedButNotTransmittingDateTime.Value).TotalSeconds > 1;

            if (volumeDelta)
            {
                // Don't auto-adjust volume while voice is transmitting to avoid potentially increasing the voice
                // activation threshold past where our voice should be for transmition.
                return;
            }

            // The timestamp is taken only after all early exits, so skipped readings do not
            // restart the 40 ms interval.
            this.m_LastSensitivityAdjustmentDateTime = DateTime.UtcNow;

            double currentVoiceThreshold = this.VoiceActivationLevel;

            // Moves the threshold toward the latest peak as a slow moving average. It falls at
            // 0.5% per step and rises at 1% per step, so upward moves are twice as fast.
            if (LastVolumePeak < currentVoiceThreshold)
            {
                // Bias it down.
                currentVoiceThreshold = (currentVoiceThreshold * .995) + (LastVolumePeak * .005);
            }
            else
            {
                // Bias it up.
                currentVoiceThreshold = (currentVoiceThreshold * .99) + (LastVolumePeak * .01);
            }

            // A decrease that would go below 0.01 is dropped, and an increase above
            // MaximumVoiceActivationThreshold is dropped. In both cases the threshold stays where
            // it was rather than being clamped to the limit.
            if (currentVoiceThreshold < VoiceActivationLevel)
            {
                if (currentVoiceThreshold < 0.01f)
                {
                    return;
                }
            }
            else if (currentVoiceThreshold > AudioConstants.MaximumVoiceActivationThreshold)
            {
                return;
            }

            // Comparing with Double.Epsilon treats any difference at all as a change, so the
            // update event fires on nearly every accepted step.
            var hasChanged = Math.Abs(this.VoiceActivationLevel - currentVoiceThreshold) > Double.Epsilon;

            // With AutoAdjust on, this only writes the in-memory cached threshold. The stored
            // setting is not written here.
            this.VoiceActivationLevel = currentVoiceThreshold;

            if (hasChanged)
            {
                // The `true` argument marks this update as coming from automatic adjustment. The
                // device-change and disconnect resets pass `false`.
                LagunaVoice.RaiseVoiceActivationLevelUpdated(currentVoiceThreshold, true);
            }
        }

        /// <summary>
        /// Handles a new peak reading from the sample aggregator.
        /// </summary>
        private void HandlePeakVolumeReading(object sender, MaxSampleEventArgs e)
        {
            try
            {
                // Readings are ignored unless local recording is active and the manager is not
                // disposed. Neither adjustment nor health tracking runs on a stopped microphone.
                if (!PlayingIntoTheVoid)
                {
                    return;
                }

                // The peak is the larger of the positive maximum and the magnitude of the negative
                // minimum. A block with max 0.3 and min -0.7 reports 0.7.
                float peak = Math.Max(e.MaxSample, Math.Abs(e.MinSample));
                // Clamps to 1 because the 32767 divisor lets a full negative sample land just past
                // -1.
                if (peak > 1f)
                {
                    peak = 1f;
                }

                LastVolumePeak = peak;
                // Sensitivity is adjusted before the health check, so CheckHealth compares against
                // the possibly updated threshold.
                AdjustVoiceSensitivity();
                CheckHealth();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The highest reading for volume in the current monitoring session.
        /// </summary>
        [MirroredProperty]
        public float LastVolumePeak
        {
            get
            {
                return m_LastVolumePeak;
            }
            private set
            {
                SetField(ref m_LastVolumePeak, value);
            }
        }

        /// <summary>
        /// The peak microphone volume, which may still be a work in progress
        /// as it does not represent the volume level at the time this is called.
        /// </summary>
        public float CurrentInputLevel
        {
            get { return this.m_LastVolumePeak; }
        }

        /// <summary>
        /// Creates and saves a new instance of a audio source.
        /// </summary>
        /// <returns>New instance of a `IAudioSource`.</returns>
        public IAudioSource GetNewAudioSource(IAudioSourceParent parent)
        {
            try
            {
                using (OutputLock.Enter())
                {
                    var newAudioTrack = this.OutputAdapter?.GetNewAudioSource(parent);
                    if (newAudioTrack == null)
                    {
                        Log.Warn("Failed to create new audio track, OutputAdapter is null.");
                        return null;
                    }

                    m_SoundTracks.Add(newAudioTrack);

                    return newAudioTrack;
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager failed to create a new audio source.");
                return null;
            }
        }

        /// <summary>
        /// Resets the local notification soundtrack, associated output tracks
        /// and custom audio tracks.
        /// </summary>
        private void UnhandlePlaybackNotifications()
        {
            // Destroy local notification tracks
            using(m_LocalPlaybackAddLock.Enter())
            {
                m_PlayingSound = false;

                if (m_LocalNotificationsSource != null)
                {
                    m_LocalNotificationsSource.Dispose();
                    m_LocalNotificationsSource = null;
                }
            }

            // Unsubscribe outgoing VoiceTracks.
            foreach(var track in m_SoundTracks)
            {
                if(track.IsDisposed)
                {
                    continue;
                }

                if(track.Parent != null)
                {
                    track.Parent.DisposeAudioSource();
                }
                else
                {
                    track.Dispose();
                }
            }

            m_SoundTracks.Clear();
        }
        #endregion
        
        public AudioHealthStatus HealthStatus
        {
            get { return m_AudioHealthStatus; }
            private set
            {
                if(SetField(ref m_AudioHealthStatus, value))
                {
                    LagunaVoice.RaiseAudioHealthChanged(m_AudioHealthStatus);
                }
            }
        }

        public void HealthCheck(string consumerName, bool isRetry = false)
        {
            var playbackHealth = PlaybackHealthStatus.Healthy;
            var recordingHealth = RecordingHealthStatus.Healthy;
            
            try
            {
                // Health is judged only for the current user's session. A missing user goes to the
                // catch and then the repair branch.
                VoiceUser user = VoiceManager.Instance.Users.Where(i => i.IsCurrentUser).FirstOrDefault();
                if(user == null)
                {
                    throw new Exception("User not found");
                }

                // A multi-user session means more than one user and neither a global nor a
                // personal mute.
                bool inMultiUserSession = VoiceManager.Instance.Users.Count > 1 && !VoiceManager.Instance.IsMuted && !user.IsMuted;

                TimeSpan multiUserDuration = VoiceManager.Instance.MultiUserDuration;
                
                playbackHealth = CheckPlaybackHealth();
                // Indeterminate ends the check with HealthStatus unchanged.
                if(playbackHealth == PlaybackHealthStatus.Indeterminate)
                {
                    return;
                }

                // The bar rises with session length. Any input is required after 15 s,
                // threshold-level input after 30 s, and loud input after 1 min.
                recordingHealth = CheckRecordingHealth(
                    inMultiUserSession && multiUserDuration > TimeSpan.FromSeconds(15),
                    inMultiUserSession && multiUserDuration > TimeSpan.FromSeconds(30),
                    inMultiUserSession && multiUserDuration > TimeSpan.FromMinutes(1)
                    );

                RecordingHealthCheckGainControl(multiUserDuration, recordingHealth);

                // Only a fully healthy result resets the status to Normal here. Other results fall
                // through to the repair logic.
                if(playbackHealth == PlaybackHealthStatus.Healthy && recordingHealth == RecordingHealthStatus.Healthy)
                {
                    this.HealthStatus = AudioHealthStatus.Normal;
                    return;
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio health check failed.");
            }

            try
            {
                // On an exception above, both statuses still hold Healthy or the last computed
                // value, so the repair uses what was known.
                if (playbackHealth != PlaybackHealthStatus.Healthy)
                {
                    if (playbackHealth == PlaybackHealthStatus.DeviceMissing || playbackHealth == PlaybackHealthStatus.DeviceMalfunction)
                    {
                        // A missing or malfunctioning device is repaired by switching to the
                        // preferred device. The status reads Normal right away, without
                        // rechecking.
                        if (DefaultOutputDeviceChecker.Playback.SetDefaultToPreferred())
                        {
                            DefaultOutputDeviceChecker.Playback.ResetDefaultDevice(true);
                            this.HealthStatus = AudioHealthStatus.Normal;
                            return;
                        }
                        else
                        {
                            this.HealthStatus = AudioHealthStatus.PlaybackFailed;
                            Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                        }
                    }
                    else
                    {
                        this.HealthStatus = AudioHealthStatus.PlaybackError;
                        Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                    }

                    // Recording is not checked until playback is healthy
                    return;
                }

                switch (recordingHealth)
                {
                    case RecordingHealthStatus.NotRecording:
                        this.HealthStatus = AudioHealthStatus.RecordingNotStarted;
                        // Starts recording under this consumer name, then checks again exactly
                        // once. The retry flag stops the recursion.
                        StartRecording(consumerName);
                        if(!isRetry)
                        {
                            HealthCheck(consumerName, true);
                            return;
                        }
                        else
                        {
                            Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                        }
                        break;
                    case RecordingHealthStatus.DeviceMissing:
                        if (DefaultOutputDeviceChecker.Recording.SetDefaultToPreferred())
                        {
                            DefaultOutputDeviceChecker.Recording.ResetDefaultDevice(true);
                            this.HealthStatus = AudioHealthStatus.Normal;
                            return;
                        }
                        else
                        {
                            this.HealthStatus = AudioHealthStatus.DeviceMissing;
                            Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                        }
                        break;
                    case RecordingHealthStatus.NoAudio:
                        this.HealthStatus = AudioHealthStatus.NoAudio;
                        Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                        break;
                    case RecordingHealthStatus.LowAudio:
                        this.HealthStatus = AudioHealthStatus.LowAudio;
                        Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                        break;
                    case RecordingHealthStatus.SubOptimalAudio:
                        this.HealthStatus = AudioHealthStatus.SubOptimalAudio;
                        Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                        break;
                    default:
                        this.HealthStatus = AudioHealthStatus.RecordingError;
                        Log.Warn("Audio health was bad: " + this.HealthStatus, null);
                        break;
                }
            }
            catch(Exception ex)
            {
                this.HealthStatus = AudioHealthStatus.UnknownError;
                Log.Error(ex, "Audio health check failed.");
            }
        }

        private void RecordingHealthCheckGainControl(TimeSpan multiUserDuration, RecordingHealthStatus recordingHealthStatus)
        {
            try
            {
                if (Desktop.Laguna.Config<bool>(a => a.Settings.Voice.InputDevice.AutomaticGainControl, false, false))
                {
                    Log.Trace("Skipping gain control health check because of automatic gain control settings.");
                    return;
                }

                if (LagunaVoice.HasUserChangedCurrentDeviceGainControl())
                {
                    Log.Trace("Skipping gain control health check because user manually changed gain control toggle.");
                    return;
                }

                // Gain prompting waits for 5 s of multi-user session.
                if (multiUserDuration < TimeSpan.FromSeconds(5))
                {
                    // Don't tell users their voice is too low at first in case they're in
                    // the middle of intro speak.
                    Log.Trace("Skipping gain control health check because multi user voice chat session "
                        + "has not been active long enough.");
                    return;
                }

                if (VoiceManager.Instance.IsMuted)
                {
                    Log.Trace("Skipping gain control health check because user is muted");
                    return;
                }

                // Only the audio-level results can lead to the gain prompt.
                if (recordingHealthStatus == RecordingHealthStatus.DeviceMissing
                    || recordingHealthStatus == RecordingHealthStatus.Healthy)
                {
                    return;
                }

                var hasMicInputAfterAdjustmentTimeout = false;
                // The same ladder as the health check: after 30 s loud input is expected, after 10
                // s threshold input, otherwise any input.
                if (InputAdapter == null)
                {
                    hasMicInputAfterAdjustmentTimeout = false;
                }
                else if (multiUserDuration > TimeSpan.FromSeconds(30))
                {
                    hasMicInputAfterAdjustmentTimeout = !InputAdapter.HasReceivedLoudMicInput;
                }
                else if (multiUserDuration > TimeSpan.FromSeconds(10))
                {
                    hasMicInputAfterAdjustmentTimeout = !InputAdapter.HasReceivedActivationMicInput;
                }
                else
                {
                    hasMicInputAfterAdjustmentTimeout = !InputAdapter.HasReceivedMicInput;
                }

                if (!hasMicInputAfterAdjustmentTimeout)
                {
                    return;
                }

                var volume = 0f;
                var isMuted = false;

                // The `using` disposes the shared wrapper once the reading is taken.
                using (IVolumeController volumeController = this.RecordingVolume)
                {
                    if (volumeController != null)
                    {
                        volume = volumeController.Volume;
                        isMuted = volumeController.IsMuted;
                    }
                }

                // A system-level mute does not raise the prompt, since more gain would not help.
                if (isMuted)
                {
                    Log.Trace("Skipping gain control health check because Windows volume is muted.");
                    return;
                }

                Log.Info("Soft muted", new { Volume = volume });
                // The prompt flag is set through AppHelper.BeginInvoke instead of on the audio
                // thread.
                Dratavo.Common.AppHelper.BeginInvoke(() => this.IsGainControlPrompting = true);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Gain control health check failed.");
            }
        }

        /// <summary>
        /// Determines whether the  prompt for enable automatic gain control as a health check
        /// is being displayed or not.
        /// </summary>
        public bool IsGainControlPrompting
        {
            get { return m_IsGainControlPrompting; }
            set
            {
                if (SetField(ref m_IsGainControlPrompting, value))
                {
                    LagunaVoice.RaiseIsGainControlPromptingChanged(m_IsGainControlPrompting);
                }
            }
        }

        /// <summary>
        /// Determines whether playback is functioning normally and if not,
        /// what prevents normal functioning.
        /// </summary>
        public PlaybackHealthStatus CheckPlaybackHealth()
        {
            try
            {
                using (OutputLock.Enter())
                {
                    if (this.OutputAdapter == null)
                    {
                        // A missing adapter counts as a missing device. This triggers a switch to
                        // the preferred device in HealthCheck.
                        return PlaybackHealthStatus.DeviceMissing;
                    }
                    else if (this.OutputAdapter.DeviceHasFaulted)
                    {
                        return PlaybackHealthStatus.DeviceMalfunction;
                    }

                    return PlaybackHealthStatus.Healthy;
                }
            }
            catch (InvalidOperationException ioe) 
            {
                Log.Error(ioe, "While checking playback health.");
                return PlaybackHealthStatus.Indeterminate;
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Exception while performing audio health check.");
                return PlaybackHealthStatus.Error;
            }
        }

        /// <summary>
        /// Determines whether recording is functioning normally and if not
        /// what prevents normal functioning.
        /// </summary>
        public RecordingHealthStatus CheckRecordingHealth(
            bool requireMicInput = false,
            bool requirActivationMicInput = false,
            bool requireLoudMicInput = false)
        {
            try
            {
                using (RecordingLock.Enter())
                {
                    if (InputAdapter == null)
                    {
                        return RecordingHealthStatus.DeviceMissing;
                    }
                    // A faulted input device is reported as not recording. HealthCheck answers
                    // that by starting recording again.
                    if (InputAdapter.DeviceHasFaulted)
                    {
                        return RecordingHealthStatus.NotRecording;
                    }
                    // The checks run in order, so the weakest missing level is the one reported.
                    if (requireMicInput && !InputAdapter.HasReceivedMicInput)
                    {
                        return RecordingHealthStatus.NoAudio;
                    }
                    if (requirActivationMicInput && !InputAdapter.HasReceivedActivationMicInput)
                    {
                        return RecordingHealthStatus.LowAudio;
                    }
                    if (requireLoudMicInput && !InputAdapter.HasReceivedLoudMicInput)
                    {
                        return RecordingHealthStatus.SubOptimalAudio;
                    }
                    return RecordingHealthStatus.Healthy;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception while performing audio health check.");

                return RecordingHealthStatus.Error;
            }
        }
        #endregion
        
        /// <summary>
        /// Verifies the audio health (recording and playback) implementations are functioning
        /// as expected and attempts a repair if possible.
        /// </summary>
        public void VerifyAndRepair()
        {
            // A plain bool guard, so overlapping calls from one flow return early. It does not
            // serialise threads entering at the same moment.
            if (m_IsRepairing)
            {
                Log.Warn("Avoiding repair because it is already in progress.");
                return;
            }

            m_IsRepairing = true;

            try
            {
                Log.Info("AudioManager.VerifyAndRepair started.");
                var playbackStatus = CheckPlaybackHealth();
                var recordingStatus = CheckRecordingHealth();
                if (playbackStatus == PlaybackHealthStatus.Healthy
                    && recordingStatus == RecordingHealthStatus.Healthy)
                {
                    Log.Info($"AudioManager detected that no repair is required according to the audio health status object.");
                    return;
                }

                if (playbackStatus != PlaybackHealthStatus.Healthy)
                {
                    Log.Warn($"AudioManager needs to repair the playback devices.", new { Status = playbackStatus });
                    DefaultOutputDeviceChecker.Playback.ResetDefaultDevice(true);

                    // This is a poor man's way to wait for a process to happen
                    System.Threading.Thread.Sleep(1000);
                    // If disconnected, the repair stops here and recording is never repaired in
                    // this pass.
                    if (!VoiceManager.Instance.IsConnected)
                    {
                        // There's no point in fixing playback devices if we're not connected.
                        return;
                    }

                    playbackStatus = CheckPlaybackHealth();
                    if (playbackStatus == PlaybackHealthStatus.DeviceMalfunction
                        || playbackStatus == PlaybackHealthStatus.DeviceMissing)
                    {
                        Log.Warn($"AudioManager ran a blind default playback device check to attempt to repair player.");
                        // A blind check runs only when the device is still missing or
                        // malfunctioning after the reset.
                        DefaultOutputDeviceChecker.Playback.BlindCheck();
                    }
                }

                if (recordingStatus != RecordingHealthStatus.Healthy)
                {
                    Log.Warn($"AudioManager needs to repair the recording devices.", new { Status = recordingStatus });
                    DefaultOutputDeviceChecker.Recording.ResetDefaultDevice(true);

                    // This is a poor man's way to wait for a process to happen
                    System.Threading.Thread.Sleep(1000);
                    if (!VoiceManager.Instance.IsConnected)
                    {
                        // There's no point in fixing recording devices if we're not connected.
                        return;
                    }

                    recordingStatus = CheckRecordingHealth();
                    if (recordingStatus == RecordingHealthStatus.NotRecording
                        || recordingStatus == RecordingHealthStatus.DeviceMissing)
                    {
                        Log.Warn($"AudioManager ran a blind default recording device check to attempt to repair recording.");
                        DefaultOutputDeviceChecker.Recording.BlindCheck();
                    }
                }
                
                // Runs only when the repair reaches the end, so any early return skips the boost.
                this.BoostMicLevel();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AudioManager.VerifyAndRepair failed.");
            }
            finally
            {
                m_IsRepairing = false;
            }
        }

        //listen for voice chat connections to enable sound/recording.
        void VoiceManager_Connected(object sender, EventArgs e)
        {
        }
        
        //listen for voice chat disconnects (errors and stuff) to disable sound/recording.
        void VoiceManager_Disconnected(object sender, CEventArgs<VoiceManagerState> eventArgs)
        {
            //We reset every disconnect to take users speak levels into account right off the bat

            // Reset to historical maximum
            AudioConstants.HistoricalMaximumVolume = AudioConstants.DefaultHistoricalMaximumVolume;
            if (Desktop.Laguna.Config<bool>(a => a.Settings.Voice.VoiceActivation.AutoAdjust, false, false))
            {
                // With auto adjust on, the threshold also goes back to its default and is
                // announced.
                this.VoiceActivationLevel = AudioConstants.DefaultVoiceActivationThreshold;
                LagunaVoice.RaiseVoiceActivationLevelUpdated(AudioConstants.DefaultVoiceActivationThreshold, false);
            }
        }

        #region Playback and Recording Volume

        /// <summary>
        /// Restores playback device volume based on previous user settings.
        /// </summary>
        private void RestoreSliders()
        {
            try
            {
                using (IVolumeController controller = this.PlaybackVolume)
                {
                    if (controller != null)
                    {
                        // Falls back to full volume (1) when no output volume is stored.
                        float restoredValue = Desktop.Laguna.Config<float?>(a => a.Settings.Voice.OutputDevice.Volume, null, false) ?? 1f;
                        controller.Volume = restoredValue;

                        // The update is raised only when the applied value differs from the stored
                        // one, which in practice means nothing was stored.
                        if (restoredValue != (Desktop.Laguna.Config<float?>(a => a.Settings.Voice.OutputDevice.Volume, null, false)))
                        {
                            LagunaVoice.RaiseOutputDeviceVolumeUpdated(restoredValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to snap devices.");
            }
        }

        /// <summary>
        /// Resets the playback device (output and volume controller) for playback.
        /// </summary>
        private void ResetSliders()
        {
            try
            {
                // Only disposes the current playback wrapper. The PlaybackVolume reference itself
                // is unchanged.
                using (this.PlaybackVolume)
                {
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to reset playback volume.");
            }
        }
        
        /// <summary>
        /// Restores recording volume if a volume level was saved previously.
        /// </summary>
        private void RestoreMicLevel()
        {
            try
            {
                using (IVolumeController controller = this.RecordingVolume)
                {
                    if (controller != null)
                    {
                        // If we have restored data, apply it, otherwise pick a comfortable level.
                        float restored = Desktop.Laguna.Config<float?>(a => a.Settings.Voice.InputDevice.Volume, null, false) ?? Math.Max(.5f, controller.Volume);
                        if (m_SoftMutedLevel.HasValue)
                        {
                            Log.Warn("Restoring Mic Level even though a stored level exists.");
                        }

                        // The pre-restore level is kept so ResetMicSlider can put the device back
                        // when recording stops. A second restore overwrites it.
                        m_SoftMutedLevel = controller.Volume;

                        controller.Volume = restored;
                        Log.Info("Restored mic level: " + m_SoftMutedLevel.Value);

                        if (restored != (Desktop.Laguna.Config<float?>(a => a.Settings.Voice.InputDevice.Volume, null, false)))
                        {
                            LagunaVoice.RaiseInputDeviceVolumeUpdated(restored);
                        }
                    }
                }

                // The boost runs after the restore, so it can lift a stored level below 0.5 when
                // boosting is enabled.
                this.BoostMicLevel();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to restore mic level.");
            }
        }

        /// <summary>
        /// Ensures the recording microphone level is usable.
        /// </summary>
        public void BoostMicLevel()
        {
            if (!Desktop.Laguna.Config<bool>(a => a.Settings.Voice.InputDevice.BoostMicrophone, false, false))
            {
                return;
            }

            try
            {
                using (IVolumeController controller = this.RecordingVolume)
                {
                    if (controller != null)
                    {
                        var recordingVolume = controller.Volume;
                        // Only raises the level, never lowers it. A mic at 0.3 goes to 0.5, and
                        // one at 0.8 is untouched.
                        if (recordingVolume < 0.5f)
                        {
                            Log.Debug("Boosting recording volume from " + recordingVolume);

                            controller.Volume = 0.5f;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "VoiceManager.BoostMicLevel");
            }
        }
        
        /// <summary>
        /// Resets the recording device for voice chat.
        /// </summary>
        private void ResetMicSlider()
        {
            try
            {
                using (IVolumeController controller = this.RecordingVolume)
                {
                    // Restores the saved level once and then forgets it, so a second reset does
                    // nothing.
                    if (controller != null && m_SoftMutedLevel.HasValue)
                    {
                        Log.Info("Restoring Gain Callback: " + m_SoftMutedLevel.Value);
                        controller.Volume = m_SoftMutedLevel.Value;
                        m_SoftMutedLevel = null;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Unable to reset mic level.");
            }
        }
        #endregion

        #region consumers

        /// <summary>
        /// Used to add a consumer name to a concurrent dictionary.
        /// </summary>
        private void AddConsumer(string consumerName, ConcurrentDictionary<string, bool> consumers)
        {
            // The same name added twice counts once. One StopPlayback or StopRecording releases it
            // entirely.
            if (!consumers.ContainsKey(consumerName))
            {
                consumers.TryAdd(consumerName, true);
            }
        }
        
        /// <summary>
        /// Used to remove a consumer name from a concurrent dictionary.
        /// </summary>
        private void RemoveConsumer(string consumerName, ConcurrentDictionary<string, bool> consumers)
        {
            bool garbage;
            consumers.TryRemove(consumerName, out garbage);
        }
        #endregion

        #region Recording consumers

        /// <summary>
        /// Stops/closes local recording of voice chat.
        /// </summary>
        /// <param name="consumerName">Source that wants to start voice recording</param>
        [MirroredMethod]
        public void StopRecording(string consumerName)
        {
            try
            {
                RemoveConsumer(consumerName, m_RecordingConsumers);

                if (m_RecordingConsumers.Count > 0)
                {
                    Log.Debug("Audio manager keeping recording open, requests:", m_RecordingConsumers);
                    return;
                }

                using (RecordingLock.Enter())
                {
                    Log.Debug("Audio manager closing recording.");
                    // Stops only a device that is active and that this manager started. The mic
                    // level is put back before the device stops.
                    if(this.InputAdapter != null && this.InputAdapter.DeviceIsActive && m_LocalRecordingActive)
                    {
                        ResetMicSlider();
                        m_LocalRecordingActive = false;
                        this.InputAdapter.StopRecording();
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Audio manager recording error.");
            }
        }
        #endregion
        
        #region Output/Input volume events
        
        /// <summary>
        /// Gets and sets the playback device volume.
        /// </summary>
        [MirroredProperty]
        public float PlaybackVolumeLevel
        {
            get { return m_PlaybackVolumeLevel; }
            set
            {
                try
                {
                    // The slider is applied first and the backing field is set even if applying
                    // fails. The reported level can therefore differ from the device.
                    this.PlaybackSlider = value;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                SetField(ref m_PlaybackVolumeLevel, value);
            }
        }
        
        /// <summary>
        /// Gets and sets playback volume.
        /// </summary>
        public IVolumeController PlaybackVolume {
            get { return this.PlayingToVolume; }
            set
            {
                var old = PlayingToVolume;
                // The new controller is wrapped and published before the old wrapper is disposed,
                // so readers never see a disposed one.
                PlayingToVolume = (value != null) ? new SyncedVolumeController(value) : null;
                // The level comes from the unwrapped controller, and a null controller reports 0.
                PlaybackVolumeLevel = (value == null) ? 0f : value.Volume;

                if (old != null)
                {
                    old.DisposeAndRemove();
                }
            }
        }
        
        /// <summary>
        /// Gets and sets playback device slider via percentage.
        /// </summary>
        public float? PlaybackSlider {
            get
            {
                using (var playback = PlaybackVolume)
                {
                    return playback?.Volume;
                }
            }
            set
            {
                using (var playback = PlaybackVolume)
                {
                    if (playback == null)
                        return;

                    // A null slider value means full volume.
                    value = value ?? 1.0f;
                    // For this controller type the applied volume is halved, so a slider of 0.8
                    // sets 0.4.
                    if (playback is Dratavo.Radium.Voice.Audio.Providers.SampleToWave16Provider.Synced)
                    {
                        // Cap to 50% until a future version
                        value = value / 2;
                    }
                    playback.Volume = value.Value;
                }
            }
        }

        /// <summary>
        /// Gets and sets recording device volume.
        /// </summary>
        [MirroredProperty]
        public float RecordingVolumeLevel
        {
            get { return m_RecordingVolumeLevel; }
            set
            {
                try
                {
                    var recordingVolume = this.RecordingVolume;
                    if (recordingVolume != null)
                    {
                        recordingVolume.Volume = value;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                SetField(ref m_RecordingVolumeLevel, value);
            }
        }
        
        /// <summary>
        /// Gets and sets recording volume.
        /// </summary>
        public IVolumeController RecordingVolume {
            get { return this.RecordingToVolume; }
            set
            {
                var old = RecordingToVolume;
                // Unlike playback, replacing this controller does not update RecordingVolumeLevel.
                this.RecordingToVolume = (value != null) ? new SyncedVolumeController(value) : null;

                if (old != null)
                {
                    old.DisposeAndRemove();
                }
            }
        }
        #endregion

        /// <summary>
        /// Releases the recording and playback adapters.
        /// </summary>
        public void Dispose()
        {
            // Repeat calls do nothing. The singleton flag is cleared even if teardown later fails.
            if (m_IsDisposed)
            {
                return;
            }

            m_IsDisposed = true;
            InstanceExists = false;

            try
            {
                // Recording is torn down before playback. The aggregator handler goes last, so no
                // peak reading lands on a half-torn-down manager.
                ResetRecordingAdapter();
                ResetPlaybackAdapter();

                if (m_MaxSampleAggregator != null)
                {
                    m_MaxSampleAggregator.MaximumCalculated -= this.HandlePeakVolumeReading;
                    m_MaxSampleAggregator = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AudioManager.Dispose failed.");
            }
        }

        #region Local Playback and Recording Declarations

        /// <summary>
        /// Changes the encoder bitrate on the fly.
        /// 
        /// Is determined with BitratePreference * 1000
        /// </summary>
        public int BitratePreference
        {
            get { return voiceEncoderBitrate; }
            set
            {
                // Notifies both BitratePreference and Bitrate. The encoder is reconfigured only
                // when the value actually changes.
                if (SetField(ref voiceEncoderBitrate, value, nameof(BitratePreference), nameof(Bitrate)))
                {
                    // Passes the derived bitrate, so a preference of 64 configures 64000.
                    PrestoNative.ConfigEncoder(40, Bitrate, 30);
                }
            }
        }

        /// <summary>
        /// Derrived from BitratePreference.
        /// </summary>
        public int Bitrate
        {
            // The preference is in kbit/s: 56 gives 56000.
            get { return (this.BitratePreference * 1000); }
        }

        /// <summary>
        /// Active noise suppression level.  Default is High.
        /// </summary>
        public NoiseSuppression NoiseSupressionPreference
        {
            get { return noiseSuppressionPreference; }
            set
            {
                // The native setting is pushed only on a real change. The startup default is never
                // sent from here.
                if(SetField(ref noiseSuppressionPreference, value))
                {
                    PrestoNative.SetNoiseSuppression(value);
                }
            }
        }

        /// <summary>
        /// Accesses high pass filter status from Presto Native
        /// </summary>
        public bool HighPassPreference
        {
            get { return highPassFilterPreference; }
            set
            {
                if(SetField(ref highPassFilterPreference, value))
                {
                    PrestoNative.SetHighPassFilterEnabled(value);
                }
            }

        }

        /// <summary>
        /// Accesses echo cancellation status from
        /// Presto Native.
        /// </summary>
        public bool EchoCancellationPreference
        {
            get { return echoCancellationPreference; }
            set
            {
                if(SetField(ref echoCancellationPreference, value))
                {
                    // A true preference maps to the Medium level; there is no way to pick another
                    // level through this property.
                    PrestoNative.SetEchoCancellation(value
                                                     ? Dratavo.Radium.Voice.Audio.Presto.PrestoNative.
                                                         EchoCancellation.Medium
                                                     : Dratavo.Radium.Voice.Audio.Presto.PrestoNative.
                                                         EchoCancellation.Disabled);

                }
            }
        }
        #endregion
    }
}
