using System;
using System.Collections.Generic;
using System.Linq;
using DratavoAudioManager.CoreAudio.Render;
using DratavoAudioManager.Common;
using Microsoft.Win32;
using NorsaRex.Contracts;

namespace Dratavo.Radium.Voice.Audio
{
	public static class AudioConstants
	{
		/// <summary>
		/// Packet lengths in milliseconds that are accepted; any other value is not in the set.
		/// </summary>
		internal static readonly HashSet<uint> AllowedPacketSizes = new HashSet<uint>(new[] { 5u, 10u, 20u, 40u, 60u });
		
		/// <summary>
		/// Gets the default voice codec property.
		/// </summary>
		public static readonly CodecInfo DefaultCodecInfo =
			new CodecInfo
			{
				Name = "EchoSpeexVBR",
				PacketMilliseconds = AudioConstants.PlaybackLatency,
				SampleRate = (uint)AudioConstants.SampleRate
			};

		public const UInt32 DefaultJitterBufferSize = 6;
		public const UInt32 MaximumJitterBufferSize = 24;
		public const Int32 SampleRate = 48000;
		public const Int32 Channels = 1;
		/// <summary>
		/// BytesPerMillisecond and PlaybackBufferSize assume 16-bit samples.
		/// </summary>
		public const Int32 Bits = 16; // don't change ths from 16!

		/// <summary>
		/// 48000 samples per second times 2 bytes per mono sample, divided by 1000, gives 96.
		/// </summary>
		public static Int32 BytesPerMillisecond = 96; // for 48khz mono 16 bit
		public const Int32 PlaybackLatency = 40; // how many milliseconds of buffering to use with playback
		public const Int32 MicrophoneBufferCount = 4;// the number of buffers to use

		public const Boolean EchoCancellationEnabled = true;
		public static Int32 EchoLatency = 80; // DEFAULT - How many milliseconds should be accounted for on the playback side

		/// <summary>
		/// 40 ms times 96 bytes gives 3840 bytes; this is computed once at type load, so later
		/// changes to BytesPerMillisecond do not update it.
		/// </summary>
		public static Int32 PlaybackBufferSize = PlaybackLatency * BytesPerMillisecond;
		public static Boolean LoopbackEnabled = false;
		public static Boolean LocalLoopbackEnabled = false;

		// used for activating the microphone for sending
		public static Single DefaultVoiceActivationThreshold = 0.035f; // matches HistoricalMaximumVolume amplitude

		public const Single MinimumVoiceActivationThreshold = 0.01f;
		public static Single MaximumVoiceActivationThreshold = 1.0f;

		// used for determining how loud the microphone has been recently to normalize audio gain
		public static Single HistoricalMaximumVolume = 0.035f;  // Current maximum, used to normalize audio
		public static Single DefaultHistoricalMaximumVolume = 0.035f;  // default maximum, used if there's not enough history yet

		public const Int32 SampleAggregatorSamples = 400;  // estimated # of samples to smooth amplitude across
		// the microphone above this level will send if voice activation is on
		public const Single MicrophoneDetectionThreshold = 0.005f; // 0.5% of the historical level i.e. 0.035 * 0.005 = 0.000175
		public const Single LoudMicrophoneDetectionThreshold = 0.1f; // 0.1 of 1.0f normalization
		public const Boolean AutoGainEnabled = true;

		// after we detect sound under the threshold it takes this many milliseconds before stopping transmission
		public const Int32 VoiceDeactivationDelayMilliseconds = 1000;
		/// <summary>
		/// Computed once from the initial HistoricalMaximumVolume; later updates to that field do
		/// not change this value.
		/// </summary>
		public static Single BackgroundNoiseThreshold = HistoricalMaximumVolume * MicrophoneDetectionThreshold; // maximum storage for background noise level

		public const Single VoiceDeactivationFactor = 0.5f;
		public const Boolean EnablePresto = true;
	}
}
