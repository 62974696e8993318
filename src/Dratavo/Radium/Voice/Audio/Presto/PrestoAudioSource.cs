/*
 * Owns one native audio-source handle, and a zero handle marks the object as disposed. Create is
 * the only constructor path. It builds the native source from the parent's description and its
 * encoded and jitter-buffered flags, or as "unloaded" with both false when there is no parent.
 * Create then copies the parent's mute state and logs a running count of live instances. The gain,
 * transmitting and muted setters throw once disposed and call the native layer only when the value
 * changes. AddPacket and AddSamples check lengths before pushing bytes to the native source.
 */
using System;
using System.Threading;
using Dratavo.Logging;
using NorsaRex.Contracts;

namespace Dratavo.Radium.Voice.Audio.Presto {
	public class PrestoAudioSource : IAudioSource {
		static readonly LogCategory defaultLogger = new LogCategory("PrestoAudioSource");
		/// <summary>
		/// Updated with Interlocked on create and destroy, so the logged count stays consistent
		/// across threads.
		/// </summary>
		static int ObjectCount = 0;
		IntPtr audioSource;
		string name;
		bool releaseWhenDone = false;
		float gainDb;
		bool isTransmitting;
		bool isMuted;

		private PrestoAudioSource() {}
		private void SetAudioSource(IntPtr audioSource) {
			this.audioSource = audioSource;
		}

		public void Dispose() {
			// A second call sees the zero handle and skips destruction. This makes the finalizer's
			// call harmless after an explicit Dispose.
			if(!(this.IsDisposed)) {
				// ReleaseWhenDone is passed through to the native destroy call unchanged.
				PrestoNative.DestroyAudioSource(this.audioSource, this.ReleaseWhenDone);
				this.audioSource = IntPtr.Zero;
				defaultLogger.Debug("DESTROY" + this.Name, Interlocked.Decrement(ref PrestoAudioSource.ObjectCount));
			}

			GC.SuppressFinalize(this);
		}

		~PrestoAudioSource() {
			this.Dispose();
		}

		void ThrowIfDisposed() {
			if(this.audioSource == IntPtr.Zero) {
				throw new ObjectDisposedException("PrestoAudioSource");
			}
		}

		public static PrestoAudioSource Create(IAudioSourceParent parent) {
			PrestoAudioSource newSource = new PrestoAudioSource();
			if(parent != null) {
				newSource.SetAudioSource(PrestoNative.CreateAudioSource(parent.Description, parent.IsEncoded, parent.IsJitterBuffered));
				newSource.Parent = parent;
				// The field starts false, so a parent that is not muted causes no native call. A
				// muted parent triggers SetAudioSourceIsMuted.
				newSource.IsMuted = parent.IsMuted;
				newSource.Name = parent.Description;
			} else {
				newSource.SetAudioSource(PrestoNative.CreateAudioSource("unloaded", false, false));
				newSource.Name = "unloaded";
			}
			
			defaultLogger.Debug("CREATE" + newSource.Name, Interlocked.Increment(ref PrestoAudioSource.ObjectCount));
			return newSource;
		}

		public string Name {
			get { return this.name; }
			private set { this.name = value; }
		}

		public bool ReleaseWhenDone {
			get { return this.releaseWhenDone; }
			set { this.releaseWhenDone = value; }
		}

		public float GainDb {
			get { return this.gainDb; }
			set {
				this.ThrowIfDisposed();

				// gainDb starts at 0, so setting 0 dB before any other value sends nothing to the
				// native side.
				if(value != this.gainDb) {
					this.gainDb = value;

					// Decibels become a linear factor of 10^(dB/20). For example, 20 dB gives 10,
					// 0 dB gives 1, and -6 dB gives about 0.501.
					float linearGain = (float)Math.Pow(10.0, 0.05 * value);
					PrestoNative.SetAudioSourceGainFactor(this.audioSource, linearGain);
				}
			}
		}

		public bool IsTransmitting {
			get { return this.isTransmitting; }
			set {
				this.ThrowIfDisposed();

				if(value != this.isTransmitting) {
					this.isTransmitting = value;
					PrestoNative.SetAudioSourceIsTransmitting(this.audioSource, value);
				}
			}
		}

		public bool IsMuted {
			get { return this.isMuted; }
			set {
				this.ThrowIfDisposed();

				if(value != this.isMuted) {
					this.isMuted = value;
					PrestoNative.SetAudioSourceIsMuted(this.audioSource, value);
				}
			}
		}

		public void AddPacket(TransmitNotification transmitNotification) {
			this.ThrowIfDisposed();

			// Only the first VoiceDataLength bytes are forwarded, so a shorter declared length is
			// allowed but a longer one is rejected.
			if(transmitNotification.VoiceDataLength > transmitNotification.VoiceData.Length) {
				throw new ArgumentOutOfRangeException("transmitNotification", "The declared length of the transmit notification is longer than the actual data.");
			}

			PrestoNative.AddAudioSourceData(this.audioSource, transmitNotification.SequenceNumber, transmitNotification.VoiceData, (UIntPtr)transmitNotification.VoiceDataLength);
		}

		public void AddSamples(byte[] buffer, int offset, int count) {
			this.ThrowIfDisposed();

			if(buffer == null) {
				throw new ArgumentNullException("buffer");
			}

			if(offset > buffer.Length || offset < 0) {
				throw new ArgumentOutOfRangeException("offset", "Offset was out of range. Must be non-negative and less than the size of the collection.");
			}

			// With a 100-byte buffer and offset 0, count 100 passes and count 101 throws.
			if(count > buffer.Length - offset || count < 0) {
				throw new ArgumentOutOfRangeException("count", "The sum of offset and count was greater than the buffer length.");
			}

			if(offset != 0) {
				throw new NotImplementedException("Non-zero offsets aren't implemented");
			}

			// Raw samples are added with sequence number 0, unlike packets, which carry their own.
			PrestoNative.AddAudioSourceData(this.audioSource, 0, buffer, (UIntPtr)count);
		}

		public void ResetBuffer() {
		}

		public IAudioSourceParent Parent {
			get;
			private set;
		}

		public bool IsDisposed {
			get { return (this.audioSource == IntPtr.Zero); }
		}
	}
}
