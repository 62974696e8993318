/*
 * Writes small text files to temporary paths and compares MurmurHash2 hashes: the normalized hash
 * treats files that differ only in line endings and whitespace as equal, while the plain file hash
 * does not. The Mod scanner fingerprints a file with that normalized hash when the section's
 * package type is Mod. It returns null for other package types and reports a missing path by
 * status.
 */
using System.IO;
using Dratavo.Domain.Games;
using Dratavo.Hashing;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using Xunit;

namespace Dratavo.Tests.Radium
{
    public class FingerprintTests
    {
        [Fact]
        public void NormalizedFileFingerprintIgnoresWhitespaceAndLineEndings()
        {
            // GetTempFileName creates each file empty; the finally block deletes all three.
            string unix = Path.GetTempFileName(), windows = Path.GetTempFileName(), other = Path.GetTempFileName();
            try
            {
                File.WriteAllText(unix, "## Title: Mod\n## Version: 1\nmain.lua\n");
                // Differs from the first file only by CRLF endings and a leading tab.
                File.WriteAllText(windows, "## Title: Mod\r\n## Version: 1\r\n\tmain.lua\r\n");
                // Differs from the first file by one version digit, which must still change the
                // normalized hash.
                File.WriteAllText(other, "## Title: Mod\n## Version: 2\nmain.lua\n");

                Assert.Equal(MurmurHash2.ComputeNormalizedFileHash(unix), MurmurHash2.ComputeNormalizedFileHash(windows));
                Assert.NotEqual(MurmurHash2.ComputeNormalizedFileHash(unix), MurmurHash2.ComputeNormalizedFileHash(other));
                // The raw hash sees the extra carriage returns and the tab.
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
        public void ModScannerFingerprintsAFileOfItsOwnSectionTypeOnly()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "local mod = {}\r\nreturn mod\r\n");
                var scanner = new Mod();

                ScanResult result = scanner.ScanFile(new FileInfo(path), new CategorySection { Id = 7, PackageType = GameSectionPackageMapPackageType.Mod });

                Assert.Equal(ScanResultStatus.Success, result.Status);
                Assert.Equal(7, result.SectionID);
                Assert.Equal(MurmurHash2.ComputeNormalizedFileHash(path), result.Fingerprint);
                // A Folder section yields null rather than a failed result.
                Assert.Null(scanner.ScanFile(new FileInfo(path), new CategorySection { PackageType = GameSectionPackageMapPackageType.Folder }));
                // A file that does not exist is reported with status DirectoryNotFound.
                Assert.Equal(ScanResultStatus.DirectoryNotFound, scanner.ScanFile(new FileInfo(path + ".missing"), new CategorySection { PackageType = GameSectionPackageMapPackageType.Mod }).Status);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
