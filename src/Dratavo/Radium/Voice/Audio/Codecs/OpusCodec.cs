/*
 * Wraps a paired Opus encoder and decoder for mono PCM at a chosen sample rate and bit depth. The
 * constructor checks the frame duration against the static table, derives the frame byte size, and
 * sets both halves up with the same rate, channel count and FEC flag. Encode takes only frames of
 * exactly FrameSize bytes, Decode pads its input, and both return freshly sized copies.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Dratavo.Logging;
using Dratavo.Radium.Voice.Audio.Opus;
using DratavoAudioManager.Common.Structures;

namespace Dratavo.Radium.Voice.Audio.Codecs {
    public class OpusCodec : IVoiceCodec, IDisposable {
        private readonly WaveFormat recordFormat;

        private readonly String description;

        private readonly String id;

        private static readonly Double[] FrameSizeTable;

        private readonly OpusEncoder encoder;

        private readonly OpusDecoder decoder;

        private readonly Int32 frameSize;

        private readonly Byte[] opusBuffer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OpusCodec(Int32 bitDepth, Double frameSizeMilliseconds, Int32 sampleRate, Int32 bitrate, Boolean enableFec, Int32 toleratedPacketLossPercent, String description = "Opus", String id = "opus") {
            this.id = "opus";
            // Frame durations outside the static table (2.5 to 60 ms) are rejected before the
            // encoder or decoder is created.
            if (!OpusCodec.FrameSizeTable.Contains<Double>(frameSizeMilliseconds)) {
                throw new ArgumentException("OpusCodec expects frame size to be one of: " + frameSizeMilliseconds.ToString());
            }
            this.id = id;
            this.recordFormat = new WaveFormat(sampleRate, bitDepth, 1);
            this.description = description;
            // Example: 48000 Hz 16-bit mono gives 768000 bits/s, 96 bytes/ms, 1920 bytes for 20 ms
            // and 960 samples; integer division truncates, so 44100 Hz yields 88 bytes/ms rather
            // than 88.2.
            Int32 bitsPerSecond = sampleRate * this.recordFormat.BitsPerSample * this.recordFormat.Channels;
            Int32 bytesPerMillisecond = bitsPerSecond / 8 / 1000;
            Int32 frameBytes = (Int32)((Double)bytesPerMillisecond * frameSizeMilliseconds);
            Int32 outputSamples = frameBytes / 2;
            this.encoder = OpusEncoder.Create(sampleRate, this.recordFormat.Channels, Application.Voip, enableFec);
            this.encoder.Bitrate = bitrate;
            this.encoder.PacketLossPercent = toleratedPacketLossPercent;
            // The scratch buffer is sized to the encoder's largest packet and reused by every
            // Encode call.
            this.opusBuffer = new Byte[this.encoder.MaxDataBytes];
            this.frameSize = this.encoder.FrameByteCount(outputSamples);
            this.decoder = OpusDecoder.Create(sampleRate, this.recordFormat.Channels, this.recordFormat.BitsPerSample, frameSizeMilliseconds, enableFec);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Byte[] Encode(Byte[] data, Int32 offset, Int32 length) {
            // Partial or oversized frames are dropped with a warning and a null result, so callers
            // must check for null.
            if (length != this.frameSize) {
                Logger.Warn("Opus encoder was passed a frame that was " + length + " bytes long... discarding.", null);
                return null;
            }
            // A nonzero offset is copied into a new array because the encoder reads the frame from
            // index 0.
            if (offset != 0) {
                Byte[] frame = new Byte[length];
                Buffer.BlockCopy(data, offset, frame, 0, length);
                data = frame;
            }
            Int32 encodedLength = this.encoder.Encode(data, length, this.opusBuffer);
            // The packet is copied out of the shared scratch buffer so the next call cannot
            // overwrite what was returned.
            Byte[] encoded = new Byte[encodedLength];
            Buffer.BlockCopy(this.opusBuffer, 0, encoded, 0, encodedLength);
            return encoded;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Byte[] Decode(Byte[] data, Int32 offset, Int32 length) {
            if (data != null && offset != 0) {
                Byte[] packet = new Byte[length];
                Buffer.BlockCopy(data, offset, packet, 0, length);
                data = packet;
            }
            // Input shorter than 4000 bytes is zero-padded to that size while the original length
            // is still passed to the decoder; null input skips both copies and reaches the decoder
            // unchanged.
            if (data != null && data.Length < 4000) {
                Array.Resize<Byte>(ref data, 4000);
            }
            Int32 decodedLength;
            Byte[] decoded = this.decoder.Decode(data, length, out decodedLength);
            if (decoded == null) {
                return null;
            }
            Byte[] result = new Byte[decodedLength];
            Buffer.BlockCopy(decoded, 0, result, 0, decodedLength);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() {
        }

        public String Id {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return this.id;
            }
        }

        public String Name {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return this.description;
            }
        }

        public Int32 FrameSize {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return this.frameSize;
            }
        }

        public WaveFormat RecordFormat {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return this.recordFormat;
            }
        }

        /// <summary>
        /// Fills the allowed frame durations, in milliseconds, that the constructor checks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static OpusCodec() {
            Double[] array = new Double[6];
            array[0] = 2.5;
            array[1] = 5.0;
            array[2] = 10.0;
            array[3] = 20.0;
            array[4] = 40.0;
            array[5] = 60.0;
            OpusCodec.FrameSizeTable = array;
        }
    }
}
