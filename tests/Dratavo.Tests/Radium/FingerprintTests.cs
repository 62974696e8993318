using System.IO;
using System.Text;
using Dratavo.Hashing;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class FingerprintTests
    {
        [Fact]
        public void NormalizedFileFingerprintIgnoresWhitespaceAndLineEndings()
        {
            string unix = Path.GetTempFileName(), windows = Path.GetTempFileName(), other = Path.GetTempFileName();
            try
            {
                File.WriteAllText(unix, "## Title: Mod\n## Version: 1\nmain.lua\n");
                File.WriteAllText(windows, "## Title: Mod\r\n## Version: 1\r\n\tmain.lua\r\n");
                File.WriteAllText(other, "## Title: Mod\n## Version: 2\nmain.lua\n");

                Assert.Equal(MurmurHash2.ComputeNormalizedFileHash(unix), MurmurHash2.ComputeNormalizedFileHash(windows));
                Assert.NotEqual(MurmurHash2.ComputeNormalizedFileHash(unix), MurmurHash2.ComputeNormalizedFileHash(other));
                Assert.NotEqual(MurmurHash2.ComputeFileHash(unix, false), MurmurHash2.ComputeFileHash(windows, false));
            }
            finally
            {
                File.Delete(unix);
                File.Delete(windows);
                File.Delete(other);
            }
        }

        [Fact]
        public void FingerprintIsAnUnsigned32BitValue()
        {
            long hash = MurmurHash2.ComputeHash(Encoding.ASCII.GetBytes("fingerprint"), false);

            Assert.InRange(hash, 0L, uint.MaxValue);
        }
    }
}
