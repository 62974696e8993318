// Stand-in for the LZMA SDK's SevenZip.Compression.LZMA.Decoder (the 7-Zip LZMA SDK is not
// served here): the members that Dratavo.Radium's ZipUtils.Decompress calls, decoding through the
// SharpCompress package's LZMA stream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    /// <summary>Progress callback of a coder (sizes in bytes so far).</summary>
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// Decodes a raw LZMA stream whose five property bytes were set beforehand.
    /// </summary>
    public class Decoder
    {
        private byte[] _properties;

        public void SetDecoderProperties(byte[] properties)
        {
            if (properties == null || properties.Length < 5)
            {
                throw new ArgumentException("LZMA properties need five bytes.", nameof(properties));
            }
            _properties = properties;
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            if (_properties == null)
            {
                throw new InvalidOperationException("SetDecoderProperties must be called first.");
            }

            using (var lzma = new LzmaStream(_properties, inStream, inSize, outSize))
            {
                var buffer = new byte[81920];
                long written = 0;
                int read;
                while ((outSize < 0 || written < outSize) && (read = lzma.Read(buffer, 0, buffer.Length)) > 0)
                {
                    outStream.Write(buffer, 0, read);
                    written += read;
                    progress?.SetProgress(inStream.CanSeek ? inStream.Position : 0, written);
                }
            }
        }
    }
}
