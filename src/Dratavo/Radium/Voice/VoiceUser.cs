/*
 * Represents one participant in a voice session. Identity and invite fields raise change
 * notifications through SetField. Mute, volume and talking state are also pushed onto an audio
 * source whenever one exists. Incoming packets reach ProcessTransmission, which runs under
 * voiceLock: it creates a source from AudioManager if needed, reapplies gain and mute, widens the
 * packet's 16-bit sequence number to 32 bits and queues the packet. Dispose sets a flag under the
 * same lock so no source is created afterwards, while DisposeAudioSource only detaches the current
 * source so the next packet builds a fresh one.
 */
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Voice.Audio;
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Voice.Audio.Codecs;
using NorsaRex.Contracts;

namespace Dratavo.Radium.Voice
{
    [MirroredMethodService]
    public class VoiceUser : BaseClass, IDisposable, IAudioSourceParent
    {
        private bool isFriend;
        public bool IsFriend
        {
            get
            {
                return this.isFriend;
            }
            set
            {
                base.SetField<bool>(ref this.isFriend, value, "IsFriend");
            }
        }

        private int id;
        public int ID
        {
            get
            {
                return this.id;
            }
            internal set
            {
                this.id = value;
            }
        }

        private int userID;
        public int UserID
        {
            get
            {
                return this.userID;
            }
            private set
            {
                this.userID = value;
            }
        }

        private string displayName;
        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                base.SetField<string>(ref this.displayName, value, "DisplayName");
            }
        }

        private string avatarUrl;
        public string AvatarUrl
        {
            get
            {
                return this.avatarUrl;
            }
            set
            {
                base.SetField<string>(ref this.avatarUrl, value, "AvatarUrl");
            }
        }

        private string inGameName;
        public string InGameName
        {
            get
            {
                return this.inGameName;
            }
            set
            {
                base.SetField<string>(ref this.inGameName, value, "InGameName");
            }
        }

        private string inGameRegion;
        public string InGameRegion
        {
            get
            {
                return this.inGameRegion;
            }
            set
            {
                base.SetField<string>(ref this.inGameRegion, value, "InGameRegion");
            }
        }

        /// <summary>
        /// Compares against the service's user ID while connected and falls back to VoiceManager's
        /// current user when offline; offline with no current user, the result is false.
        /// </summary>
        public bool IsCurrentUser
        {
            get
            {
                bool result;
                if (ServiceProxy.Instance.IsConnected)
                {
                    result = (ServiceProxy.Instance.UserID == this.UserID);
                }
                else
                {
                    result = (VoiceManager.Instance.CurrentUser != null && this.UserID == VoiceManager.Instance.CurrentUser.UserID);
                }
                return result;
            }
        }

        public Preferences GetPreferences()
        {
            return new Preferences
            {
                IsMuted = this.IsMuted,
                Volume = this.Volume
            };
        }

        /// <summary>
        /// Applies values through the property setters, so volume is clamped and a live audio
        /// source picks up the new mute state and gain.
        /// </summary>
        public void LoadPreferences(Preferences prefs)
        {
            this.IsMuted = prefs.IsMuted;
            this.Volume = prefs.Volume;
        }

        /// <summary>
        /// Clears the field before disposing, so code that copies audioSource into a local sees
        /// null rather than a disposed source; the next ProcessTransmission call then requests a
        /// new one.
        /// </summary>
        public void DisposeAudioSource()
        {
            if (this.audioSource != null)
            {
                IAudioSource source = this.audioSource;
                this.audioSource = null;
                source.Dispose();
            }
        }

        private bool isTalking;
        [MirroredProperty]
        public bool IsTalking
        {
            get
            {
                return this.isTalking;
            }
            set
            {
                // The talking state is sent only when SetField reports a change, but the
                // transmitting flag is pushed to the source on every set.
                if (this.SetField<bool>(ref this.isTalking, value, "IsTalking"))
                {
                    Laguna.Voice.SendUserTalkingState(this.ID, value);
                }
                // Reads the field once so the null check and the assignment use the same reference
                // even if DisposeAudioSource clears the field in between.
                IAudioSource pSource = this.audioSource;
                if (pSource != null)
                {
                    pSource.IsTransmitting = value;
                }
            }
        }

        private bool isMuted;
        [MirroredProperty]
        public bool IsMuted
        {
            get
            {
                return this.isMuted;
            }
            set
            {
                // Unlike IsTalking, nothing here depends on SetField's result: the source gets the
                // value whether or not it changed.
                this.SetField<bool>(ref this.isMuted, value, "IsMuted");
                IAudioSource pSource = this.audioSource;
                if (pSource != null)
                {
                    pSource.IsMuted = value;
                }
            }
        }

        public bool IsJitterBuffered
        {
            get
            {
                return true;
            }
        }

        public bool IsEncoded
        {
            get
            {
                return true;
            }
        }

        public string Description
        {
            get
            {
                return this.DisplayName;
            }
        }

        /// <summary>
        /// Taken from the codec chosen in the constructor, which replaces missing or invalid codec
        /// info with the default.
        /// </summary>
        public uint JitterInterval
        {
            get
            {
                return this.codecInfo.PacketMilliseconds;
            }
        }

        [MirroredMethod]
        public void Mute()
        {
            VoiceManager.Instance.MuteUser(this, false);
        }

        public DateTime InviteDateTime
        {
            get
            {
                return this.inviteDateTime;
            }
            set
            {
                base.SetField<DateTime>(ref this.inviteDateTime, value, "InviteDateTime");
            }
        }

        public int InviteTimeout
        {
            get
            {
                return this.inviteTimeout;
            }
            set
            {
                base.SetField<int>(ref this.inviteTimeout, value, "InviteTimeout");
            }
        }

        private VoiceInviteStatus inviteStatus;
        [MirroredProperty]
        public VoiceInviteStatus InviteStatus
        {
            get
            {
                return this.inviteStatus;
            }
            set
            {
                base.SetField<VoiceInviteStatus>(ref this.inviteStatus, value, "InviteStatus");
            }
        }

        private readonly LogCategory log;

        /// <summary>
        /// Serializes Dispose and ProcessTransmission, so a packet cannot create or feed a source
        /// while disposal runs.
        /// </summary>
        private readonly SmartLock voiceLock;
        /// <summary>
        /// Sequence state used only by UpdateSequenceNumber under voiceLock: lastSequence is the
        /// newest 16-bit value accepted and sequenceHigh the upper 16 bits currently applied.
        /// </summary>
        private bool hasSequence;
        private ushort lastSequence;
        private uint sequenceHigh;
        private IAudioSource audioSource;

        private float volume = 0.5f;
        [MirroredProperty]
        public float Volume
        {
            get
            {
                return this.volume;
            }
            set
            {
                // Out-of-range values are clamped rather than rejected, e.g. 1.3 becomes 1 and
                // -0.2 becomes 0; gain is recomputed only when the stored value changes and a
                // source exists.
                if (value < 0f)
                {
                    this.log.Warn("Can't set volume to less than zero", value);
                    value = 0f;
                }
                else if (value > 1f)
                {
                    Logger.Warn("Can't set volume past one hundred percent", value);
                    value = 1f;
                }
                if (this.SetField<float>(ref this.volume, value, "Volume") && this.audioSource != null)
                {
                    this.UpdateGain();
                }
            }
        }

        private void UpdateGain()
        {
            // Maps volume linearly to decibels around the midpoint: 0 gives -15 dB, 0.5 gives 0 dB
            // and 1 gives +15 dB.
            this.audioSource.GainDb = (this.volume - 0.5f) * 30f;
        }

        private bool isDisposed;

        public VoiceUser(int id, int userID, string displayName, string avatarUrl, CodecInfo codecInfo, bool createAudioSource)
        {
            this.voiceLock = new SmartLock("VoiceUser", -1);
            this.log = new LogCategory("VoiceUser: " + displayName)
            {
                DebugLevel = LogLevel.Trace,
                AlphaLevel = LogLevel.Trace,
                BetaLevel = LogLevel.Debug
            };
            // Fields are assigned directly, or through the private UserID setter, so construction
            // raises no change notifications.
            this.id = id;
            this.UserID = userID;
            this.displayName = displayName;
            this.avatarUrl = avatarUrl;
            // A null codec falls back to the default, and so does one that fails validation, after
            // a warning.
            codecInfo = (codecInfo ?? AudioConstants.DefaultCodecInfo);
            if (!CodecInfoExtensions.IsValid(codecInfo))
            {
                this.log.Warn("Invalid codec description encountered, using default codec.", codecInfo);
                codecInfo = AudioConstants.DefaultCodecInfo;
            }
            this.codecInfo = codecInfo;
        }

        public void Dispose()
        {
            using (this.voiceLock.Enter("Dispose", 269))
            {
                // Once set, ProcessTransmission ignores further packets; the source is disposed
                // but the field keeps its reference.
                this.isDisposed = true;
                if (this.audioSource != null)
                {
                    this.audioSource.Dispose();
                }
            }
        }

        public void ProcessTransmission(TransmitNotification transmission)
        {
            using (this.voiceLock.Enter("ProcessTransmission", 284))
            {
                if (!this.isDisposed)
                {
                    // The source is created on the first packet; if AudioManager returns null the
                    // packet is dropped and creation is tried again on the next one.
                    if (this.audioSource == null)
                    {
                        this.audioSource = AudioManager.Instance.GetNewAudioSource(this);
                    }
                    if (this.audioSource != null)
                    {
                        // Gain and mute are reapplied on every packet so a newly created source
                        // starts with the user's current settings.
                        this.UpdateGain();
                        this.audioSource.IsMuted = this.isMuted;
                        // Must run before AddPacket so the source receives the widened 32-bit
                        // sequence number.
                        this.UpdateSequenceNumber(transmission);
                        this.audioSource.AddPacket(transmission);
                    }
                }
            }
        }

        /// <summary>
        /// Extends the 16-bit counter to 32 bits by tracking how often it wraps; the first packet
        /// seeds the upper half from its own SequenceNumber and is passed on unchanged.
        /// </summary>
        private void UpdateSequenceNumber(TransmitNotification transmission)
        {
            ushort sequence = (ushort)transmission.SequenceNumber;
            if (this.hasSequence)
            {
                int delta = sequence - this.lastSequence;
                uint high;
                // A forward jump of more than half the range means a late packet from before the
                // last wrap, so it gets the previous upper half and lastSequence stays put; e.g.
                // last 2, incoming 65534 gives delta 65532.
                if (delta > 32767)
                {
                    high = this.sequenceHigh - 1u;
                }
                else if (delta < -32768)
                {
                    // A drop of more than half the range means the counter wrapped: e.g. last
                    // 65530, incoming 3 gives delta -65527, so the upper half is incremented and
                    // stored and 3 becomes the last value.
                    high = (this.sequenceHigh += 1u);
                    this.lastSequence = sequence;
                }
                else
                {
                    high = this.sequenceHigh;
                    // Within the same wrap only newer packets advance lastSequence; an older or
                    // repeated one leaves it, and so does a delta of exactly -32768.
                    if (delta > 0)
                    {
                        this.lastSequence = sequence;
                    }
                }
                // Rewrites the packet's number in place as the chosen upper half over the original
                // low 16 bits.
                transmission.SequenceNumber = high << 16 | sequence;
            }
            else
            {
                this.sequenceHigh = transmission.SequenceNumber >> 16;
                this.lastSequence = sequence;
                this.hasSequence = true;
            }
        }

        private readonly CodecInfo codecInfo;

        private int inviteTimeout;

        private DateTime inviteDateTime;

        /// <summary>
        /// Holder for the two settings that GetPreferences produces and LoadPreferences applies.
        /// </summary>
        public class Preferences
        {
            public bool IsMuted { get; set; }

            public float Volume { get; set; }
        }
    }
}
