/*
 * Declares the P/Invoke surface of the native Presto audio library and bridges its callbacks back
 * to managed adapters. The static constructor builds the weak references and the four callback
 * delegates, then pushes encoder, wave-buffer and audio-processing defaults to native code before
 * any other member of the class is used. SetOutputDevice and SetInputDevice put the adapter in a
 * weak reference and hand native code a delegate held in a static field. The Internal_ handlers
 * later look the adapter up through that reference, forward the event, and log and discard any
 * exception. All input-side callbacks share ConsumerRef, so only the most recently registered
 * input adapter receives them.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Dratavo.Radium.Voice.Audio.Presto
{
	public static class PrestoNative
	{
		/// <summary>
		/// Passed by value to the native call: None is 0 and each following level adds one, so the
		/// native side must use the same numbering.
		/// </summary>
		public enum EchoCancellation
		{
			None = 0,
			LowSuppression,
			ModerateSuppression,
			HighSuppression
		};

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetEchoLatencyOverride")]
		public static extern void SetEchoLatencyOverride(int ms);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetGainControl")]
		public static extern void SetGainControl(int targetVolume, int maxGain);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetEchoCancellation")]
		public static extern void SetEchoCancellation(EchoCancellation level);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetHighPassFilterEnabled")]
		public static extern void SetHighPassFilterEnabled(bool enabled);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetNoiseSuppression")]
		public static extern void SetNoiseSuppression(NoiseSuppression level);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_ConfigEncoder")]
		public static extern void ConfigEncoder(int packetMs, int targetBitrate, int packetLossPct);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_ConfigWave")]
		public static extern void ConfigWave(int inBufferCount, int outBufferCount);

		/// <summary>
		/// The callback passed here comes from a static field so the garbage collector cannot
		/// reclaim it while native code still holds its pointer.
		/// </summary>
		[DllImport("Dratavo.Presto.Interface.dll", CharSet = CharSet.Unicode, EntryPoint = "Presto_SetOutputDevice")]
		static extern private void Internal_SetOutputDevice(string deviceId, int bufferSize, PlaybackCallback callback, bool isWaveOut);
		/// <summary>
		/// The weak reference is set before native registration so a callback fired right after can
		/// already find the adapter; registering another adapter replaces the target.
		/// </summary>
		internal static void SetOutputDevice(PrestoAudioOutputAdapter outputDevice, string deviceId, int bufferSize, bool isWaveOut)
		{
			DeviceAdapterReference.Target = outputDevice;

			Internal_SetOutputDevice(deviceId, bufferSize, PlaybackStopped, isWaveOut);
		}

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_StartPlayback")]
		public static extern void StartPlayback();

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_StopPlayback")]
		public static extern void StopPlayback();

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetPlaybackIsMuted")]
		public static extern void SetPlaybackIsMuted(bool isMuted);

		[DllImport("Dratavo.Presto.Interface.dll", CharSet = CharSet.Unicode, EntryPoint = "Presto_SetInputDevice")]
		static extern private void Internal_SetInputDevice(string deviceId, int bufferSize, RecordingCallback callback, bool isWaveOut);
		/// <summary>
		/// Same pattern as the output side, but stored in ConsumerRef, which the recording
		/// callbacks also read.
		/// </summary>
		internal static void SetInputDevice(PrestoAudioInputAdapter inputDevice, string deviceId, int bufferSize, bool isWaveOut)
		{
			ConsumerRef.Target = inputDevice;

			Internal_SetInputDevice(deviceId, bufferSize, RecorderStopped, isWaveOut);
		}

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_StartRecording")]
		static extern private void Internal_StartRecording(SendPacket sendPacket, RecordingStopped recordingStopped);
		/// <summary>
		/// Both recording callbacks come from static fields, so native code never holds a delegate
		/// that could be collected.
		/// </summary>
		internal static void StartRecording()
		{
			Internal_StartRecording(PacketSender, RecordingStoppedHandler);
		}

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_StopRecording")]
		public static extern void StopRecording();

		/// <summary>
		/// The returned IntPtr is the handle that the other AudioSource calls and
		/// DestroyAudioSource take.
		/// </summary>
		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_CreateAudioSource")]
		public static extern IntPtr CreateAudioSource(string name, bool useOpus, bool useJitterBuffer);

		/// <summary>
		/// The reliability contract says the call may fail but will not corrupt state, which
		/// permits it inside a constrained execution region.
		/// </summary>
		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_DestroyAudioSource")]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		public static extern void DestroyAudioSource(IntPtr source, bool waitUntilDone);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetAudioSourceGainFactor")]
		public static extern void SetAudioSourceGainFactor(IntPtr source, float gainFactor);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetAudioSourceIsTransmitting")]
		public static extern void SetAudioSourceIsTransmitting(IntPtr source, bool isTransmitting);

		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_SetAudioSourceIsMuted")]
		public static extern void SetAudioSourceIsMuted(IntPtr source, bool isMuted);

		/// <summary>
		/// length is a UIntPtr so it matches a native pointer-sized length on either bitness.
		/// </summary>
		[DllImport("Dratavo.Presto.Interface.dll", EntryPoint = "Presto_AddAudioSourceData")]
		public static extern void AddAudioSourceData(IntPtr source, uint sequenceNumber, byte[] data, UIntPtr length);
		
		#region Delegates

		/// <summary>
		/// Cdecl matches the native callback convention; LPStr marshals the reason as an ANSI C
		/// string, and a null pointer arrives as a null string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void PlaybackCallback([MarshalAs(UnmanagedType.LPStr)] string reason);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void RecordingCallback([MarshalAs(UnmanagedType.LPStr)] string reason);
		/// <summary>
		/// SizeParamIndex = 1 makes the marshaler copy as many bytes as the second argument gives
		/// into a new managed array.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate bool SendPacket([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] data, UIntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void RecordingStopped([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] data, UIntPtr length);

		#endregion

		/// <summary>
		/// Holds the input adapter weakly; the recorder-stopped, send-packet and recording-stopped
		/// callbacks all read it.
		/// </summary>
		private static readonly WeakReference ConsumerRef;
		private static readonly WeakReference DeviceAdapterReference;        // This is a WeakReference because we can't hold a reference to the audio device or it will never be cleaned up

		/// <summary>
		/// Kept in static readonly fields for the life of the process, so the function pointers
		/// native code received stay valid.
		/// </summary>
		private static readonly PlaybackCallback PlaybackStopped;
		private static readonly RecordingCallback RecorderStopped;
		private static readonly SendPacket PacketSender;
		private static readonly RecordingStopped RecordingStoppedHandler;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "We really want to avoid any reference to this when we hand it off to native code.")]
		static PrestoNative()
		{
			// Both references start empty; callbacks that arrive before any adapter registers find
			// no target and do nothing.
			ConsumerRef = new WeakReference(null);
			DeviceAdapterReference = new WeakReference(null);

			PlaybackStopped = Internal_PlaybackStopped;
			RecorderStopped = Internal_RecorderStopped;
			PacketSender = Internal_SendPacket;
			RecordingStoppedHandler = Internal_RecordingStopped;

			// Runs the first time the class is touched, so AudioManager.Instance must be ready by
			// then: 40 ms packets, its bitrate and 30 percent expected loss.
			ConfigEncoder(40, AudioManager.Instance.Bitrate, 30);

			// Both branches configure 14 input and 14 output wave buffers.
			if (Environment.OSVersion.Version.Major < 6)
			{
				ConfigWave(14, 14);
			}
			else
			{
				int inCount = 14;
				int outCount = 14;

				ConfigWave(inCount, outCount);
			}

			// Processing defaults: gain control with target 0 and maximum gain 70, the strongest
			// echo cancellation, a high-pass filter and high noise suppression.
			SetGainControl(0, 70);
			SetEchoCancellation(EchoCancellation.HighSuppression);
			SetHighPassFilterEnabled(true);
			SetNoiseSuppression(NoiseSuppression.High);

		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This is being called from an unmanaged thread so an unhandled exception will cause a crash.")]
		static void Internal_PlaybackStopped(string reason)
		{
			try
			{
				// If the adapter has been collected, Target is null and the stop event is dropped.
				var deviceAdapter = DeviceAdapterReference.Target as PrestoAudioOutputAdapter;
				if (deviceAdapter != null)
					deviceAdapter.DeviceError(reason);
			}
			catch (Exception ex)
			{
				Dratavo.Logging.Logger.Error(ex);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This is being called from an unmanaged thread so an unhandled exception will cause a crash.")]
		static void Internal_RecorderStopped(string reason)
		{
			try
			{
				var deviceAdapter = ConsumerRef.Target as PrestoAudioInputAdapter;
				if (deviceAdapter != null)
					deviceAdapter.DeviceError(reason);
			}
			catch (Exception ex)
			{
				Dratavo.Logging.Logger.Error(ex);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This is being called from an unmanaged thread so an unhandled exception will cause a crash.")]
		static bool Internal_SendPacket(byte[] data, UIntPtr length)
		{
			try
			{
				var deviceAdapter = ConsumerRef.Target as PrestoAudioInputAdapter;
				// SizeParamIndex already sized the array to length bytes, so data.Length serves as
				// the count.
				if (deviceAdapter != null)
					deviceAdapter.OnPacketAvailable(data, 0, data.Length);
			}
			catch (Exception ex)
			{
				Dratavo.Logging.Logger.Error(ex);
			}

			// Native code learns from this return value whether transmission is on; it is read
			// even when no adapter exists or forwarding threw.
			return VoiceManager.Instance.IsTransmitting;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This is being called from an unmanaged thread so an unhandled exception will cause a crash.")]
		static void Internal_RecordingStopped(byte[] data, UIntPtr length)
		{
			try
			{
				// Like the other handlers, this drops the event when the input adapter is gone.
				var deviceAdapter = ConsumerRef.Target as PrestoAudioInputAdapter;
				if (deviceAdapter != null)
					deviceAdapter.RecordingStoppedDelegate(data);
			}
			catch (Exception ex)
			{
				Dratavo.Logging.Logger.Error(ex);
			}
		}
	}
}
