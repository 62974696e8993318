/*
 * Round-trips a nested folder through ZipUtils.Zip and ExtractZip and compares the file contents.
 * It then writes by hand an archive whose entry climbs out of the target folder and expects
 * extraction to fail. Each test instance gets its own temporary root, which Dispose deletes
 * recursively.
 */
using System;
using System.IO;
using Dratavo.Compression.Zip;
using Dratavo.Tests.Services;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Dratavo.Tests.Common
{
    public class ZipUtilsTests : IDisposable
    {
        private readonly DirectoryInfo _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N")));

        public ZipUtilsTests()
        {
            // The instance is not kept; the tests only call the static Zip and ExtractZip, so the
            // constructor runs only for what it does with the sentry.
            new ZipUtils(new RecordingSentry());
        }

        public void Dispose() => _root.Delete(true);

        [Fact]
        public void ZipsAFolderAndExtractsItBack()
        {
            var source = _root.CreateSubdirectory("source");
            Directory.CreateDirectory(Path.Combine(source.FullName, "mods", "sub"));
            File.WriteAllText(Path.Combine(source.FullName, "mods", "sub", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source.FullName, "top.txt"), "top");
            var zip = new FileInfo(Path.Combine(_root.FullName, "pack.zip"));

            ZipUtils.Zip(source, zip);
            var target = new DirectoryInfo(Path.Combine(_root.FullName, "target"));
            ZipUtils.ExtractZip(zip, target);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target.FullName, "mods", "sub", "a.txt")));
            Assert.Equal("top", File.ReadAllText(Path.Combine(target.FullName, "top.txt")));
        }

        [Fact]
        public void RefusesAnEntryThatLeavesTheTargetFolder()
        {
            var zipPath = Path.Combine(_root.FullName, "evil.zip");
            using (var zipStream = new ZipOutputStream(File.Create(zipPath)))
            {
                // Followed literally, ../escaped.txt would land in the root, one level above
                // target.
                zipStream.PutNextEntry(new ZipEntry("../escaped.txt"));
                zipStream.WriteByte((byte)'x');
            }
            var target = new DirectoryInfo(Path.Combine(_root.FullName, "target"));

            var error = Assert.Throws<AggregateException>(() => ZipUtils.ExtractZip(new FileInfo(zipPath), target));

            // Every error gathered in the aggregate must be an IOException, and nothing may be
            // written where the entry points.
            Assert.All(error.InnerExceptions, e => Assert.IsAssignableFrom<IOException>(e));
            Assert.False(File.Exists(Path.Combine(_root.FullName, "escaped.txt")));
        }
    }
}
