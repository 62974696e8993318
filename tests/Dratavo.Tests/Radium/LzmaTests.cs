/*
 * Frames LZMA data by hand in the layout ZipUtils.Decompress reads: five property bytes, then the
 * uncompressed length as eight bytes in the machine's byte order, then the compressed data. The
 * round trip must give back the original bytes exactly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.Radium.InstallManagement.Zip;
using SharpCompress.Compressors.LZMA;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class LzmaTests
    {
        [Fact]
        public void DecompressReadsThePropertiesAndSizeHeaderBeforeThePayload()
        {
            // 22 characters repeated 200 times gives 4400 bytes of text that compresses well.
            byte[] original = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("java runtime manifest ", 200)));
            var packed = new MemoryStream();
            byte[] properties;
            var payload = new MemoryStream();
            // Disposing the encoder flushes the last compressed bytes into payload, so payload is
            // read only after the using block.
            using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, payload))
            {
                properties = lzma.Properties;
                lzma.Write(original, 0, original.Length);
            }
            packed.Write(properties, 0, 5);
            packed.Write(BitConverter.GetBytes((long)original.Length), 0, 8);
            byte[] compressed = payload.ToArray();
            packed.Write(compressed, 0, compressed.Length);
            byte[] input = packed.ToArray();

            Assert.Equal(original, ZipUtils.Decompress(input, 0, input.Length));
        }
    }
}
