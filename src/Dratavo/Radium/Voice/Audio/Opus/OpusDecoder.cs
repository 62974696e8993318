using System;
using System.Runtime.CompilerServices;
using System.Security;

namespace Dratavo.Radium.Voice.Audio.Opus
{
	/// <summary>
	/// Represents an Opus Audio Decoder capable of decoding audio data from remote sources.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public partial class OpusDecoder : IDisposable
	{
		/// <summary>
		/// Opus decoder with a fixed 4000-byte output buffer. With FEC on, output runs one packet
		/// behind, so the next packet can rebuild a lost one.
		/// </summary>
		private readonly byte[] mRawBufferPlc;
		private readonly bool UseFec;
		private readonly int MaxOutputSampleDataSize;
		private IntPtr mDecoder;
		private bool mRunPlc;
		private int mSchrodingersCat;
		private readonly byte[] mLastPacket;
		private int mLastPacketLength;
		private int mOutputSamplingRate;
		private int mOutputChannels;
		private int mOutputBitDepth;
		private int mMaxDataBytes;
		private volatile bool mIsDisposed;

		/// <summary>
		/// Create an OpusAudioDecoder and initialize its values.
		/// </summary>
		/// <param name="outputSampleRate">
		/// Sample rate to decode at (Hz). <para />
		/// This must be one of 8000, 12000, 16000, 24000 or 48000.
		/// </param>
		/// <param name="outputChannels">
		/// Number of channels to decode. <para />
		/// This must be 1 or 2.
		/// </param>
		/// <param name="outputBitDepth">
		/// The number of bits per sample populated in output sample data. <para />
		/// Must be a multiple of 8. Ex. 16 bits = 2 bytes.
		/// </param>
		/// <param name="frameSizeMs">Duration of a frame in milliseconds.</param>
		/// <param name="enableFec">Whether or not to enable forward error correction.</param>
		public static OpusDecoder Create(int outputSampleRate, int outputChannels, int outputBitDepth, double frameSizeMs, bool enableFec)
		{
			switch(outputSampleRate)
			{
				case 8000:
				case 12000:
				case 16000:
				case 24000:
				case 48000:
					{
						switch(outputChannels)
						{
							case 1:
							case 2:
								{
									IntPtr p;
									IntPtr decoder = LibOpus.opus_decoder_create(outputSampleRate, outputChannels, out p);

									// The native library is 32-bit only. On a 64-bit process this
									// throws after the decoder is created, and that decoder is
									// never freed.
									if(IntPtr.Size != 4)
									{
										throw new Exception("PACKAGING ERROR: IntPtr size does not match dll targets");
									}
									return new OpusDecoder(decoder, outputSampleRate, outputChannels, outputBitDepth, frameSizeMs, enableFec);
								}
							default:
								throw new ArgumentOutOfRangeException("outputChannels", "Value must be between 1 and 2, inclusive.");
						}
					}
				default:
					throw new ArgumentOutOfRangeException("outputSampleRate", "Value must be 8000, 12000, 16000, 24000, or 48000, specifically.");
			}
		}

		private OpusDecoder(IntPtr decoder, int outputSamplingRate, int outputChannels, int outputBitDepth, double frameSizeMs, bool enableFec)
		{
			this.mRunPlc = true;
			this.UseFec = enableFec;
			this.mDecoder = decoder;

			this.OutputSamplingRate = outputSamplingRate;
			this.OutputChannels = outputChannels;
			this.OutputBitDepth = outputBitDepth;

			// Example: 48000 Hz, 2 channels, 20 ms, 16 bits gives 48 * 2 * 20 * 2 = 3840 bytes.
			this.MaxOutputSampleDataSize = (int)((outputSamplingRate / (double)1000) * outputChannels * frameSizeMs * (outputBitDepth / (double)8));
			this.MaxDataBytes = 4000;
			this.mRawBufferPlc = new byte[MaxDataBytes];
			this.mLastPacket = new byte[MaxDataBytes];
		}

		/// <summary>
		/// Decodes an Opus encoded packet.
		/// </summary>
		/// <param name="inputOpusData">
		/// Encoded data to decode. <para />
		/// Can be set to null if data was lost to indicate that the decoder should use forward error correction (if it was enabled) or packet loss concealment.
		/// </param>
		/// <param name="dataLength">
		/// The length of the audio data to process.
		/// </param>
		/// <param name="decodedLength">Contains the available decoded sample data when the function returns.</param>
		/// <returns>
		/// Decoded sample data if the decoder is not returning null.
		/// </returns>
		/// <exception cref="System.Exception">
		/// If the data could not be decoded.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// If this OpusAudioDecoder has been disposed.
		/// </exception>
		public unsafe byte[] Decode(byte[] inputOpusData, int dataLength, out int decodedLength)
		{
			if(mIsDisposed)
			{
				throw new ObjectDisposedException("OpusAudioDecoder disposed.");
			}
			Int32 samples = 0;
			bool restartPlc = inputOpusData == null;

			// The packet is copied into mLastPacket, so it must also fit in 4000 bytes.
			if(!restartPlc && (dataLength < 0 || dataLength > inputOpusData.Length || dataLength > this.mLastPacket.Length))
			{
				throw new ArgumentOutOfRangeException("dataLength");
			}

			// Determine the number of samples to decode
			if(restartPlc)
			{
				int errNo = LibOpus.opus_decoder_ctl(mDecoder, Ctl.OPUS_GET_LAST_PACKET_DURATION_REQUEST, out samples);
				samples = Math.Min(samples, this.MaxFrameCount());
			}
			else
			{
				samples = this.MaxFrameCount();
			}

			// With FEC, the first call only saves the packet, because there is no earlier packet
			// yet to decode.
			if(!this.UseFec || this.mSchrodingersCat > 0)
			{
				// Decode
				fixed(byte* output = this.mRawBufferPlc)
				{
					IntPtr outputPtr = new IntPtr(output);
					if(this.UseFec)
					{
						// The previous packet was lost, so its audio is rebuilt from the FEC data
						// in the current packet (decode_fec = 1).
						if(this.mRunPlc)
						{
							int errNo = LibOpus.opus_decoder_ctl(mDecoder, Ctl.OPUS_GET_LAST_PACKET_DURATION_REQUEST, out samples);
							samples = Math.Min(samples, this.MaxFrameCount());

							samples = LibOpus.opus_decode(this.mDecoder, restartPlc ? null : inputOpusData, dataLength, outputPtr, samples, 1);
						}
						else
						{
							samples = this.MaxFrameCount();
							samples = LibOpus.opus_decode(this.mDecoder, this.mLastPacket, this.mLastPacketLength, outputPtr, samples, 0);
						}
					}
					else
					{
						samples = LibOpus.opus_decode(this.mDecoder, restartPlc ? null : inputOpusData, dataLength, outputPtr, samples, 0);
					}
				}
				if(samples < 0)
				{
					throw new Exception("OpusAudioDecoder: Unable to decode" + (Errors)samples);
				}
			}
			// Converts decoded frames to bytes using the configured channel count and bit depth.
			decodedLength = samples * this.OutputChannels * (this.OutputBitDepth / 8);

			// Remembers whether this call was a loss, so the next call can choose between FEC
			// recovery and a normal decode.
			this.mRunPlc = restartPlc;

			if(!restartPlc)
			{
				System.Array.Copy(inputOpusData, this.mLastPacket, dataLength);
				this.mLastPacketLength = dataLength;
			}

			this.mSchrodingersCat++;

			// Callers get null only for the first FEC packet. Otherwise they get the shared
			// internal buffer, which the next call overwrites.
			if(this.UseFec == false || this.mSchrodingersCat > 1)
			{
				return this.mRawBufferPlc;
			}
			else
			{
				return null;
			}
		}

		public int FrameCount(int bufferSize)
		{
			// Example: 16 bits and 2 channels give 4 bytes per frame, so 4000 bytes hold 1000
			// frames.
			var bytesPerFrame = this.OutputBitDepth / 8 * this.OutputChannels;
			return bufferSize / bytesPerFrame;
		}

		private int MaxFrameCount()
		{
			return this.FrameCount(Math.Min(this.MaxDataBytes, this.mRawBufferPlc.Length));
		}

		public int OutputSamplingRate
		{
			get { return this.mOutputSamplingRate; }
			private set { this.mOutputSamplingRate = value; }
		}

		public int OutputChannels
		{
			get { return this.mOutputChannels; }
			private set { this.mOutputChannels = value; }
		}

		public int OutputBitDepth
		{
			get { return this.mOutputBitDepth; }
			private set { this.mOutputBitDepth = value; }
		}

		public int MaxDataBytes
		{
			get { return this.mMaxDataBytes; }
			set { this.mMaxDataBytes = value; }
		}

		~OpusDecoder()
		{
			// Clean up unmanaged resources
			Dispose();
		}
	}
}
