/*
 * Tests ModFileAnalyzer on package and script files built in a temporary folder. Package writes a
 * small package file in memory from pairs of resource type and data, and Png supplies image bytes
 * of a chosen size for thumbnail resources. From each file, the analyzer reads the name, the
 * enabled state and a thumbnail. The tests check those results and the thumbnail file saved in the
 * shared thumbnail directory, which is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.Games.Sims4;
using Dratavo.Games.Sims4.Files.Package;
using Dratavo.Games.Sims4.Script;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class Sims4ModFileAnalyzerTests
    {
        [Fact]
        public void APackageGetsItsLargestThumbnailSavedAndADisabledOneWithNoThumbnailKeepsTheFileTypeAsThumbnail()
        {
            using var folder = new GameFolder();
            // A GUID in the name keeps this test's thumbnail file from clashing with other runs,
            // because it lands in a shared directory named after the mod.
            var name = "Hair" + Guid.NewGuid().ToString("N");
            var casp = (Constants.CASP, new byte[] { 1, 2, 3 });
            var package = folder.File(name + ".package");
            // Two resources of the two given types hold PNGs 2 and 8 pixels wide, placed around a
            // CASP resource; the saved thumbnail must be the 8-pixel one, so the largest wins.
            File.WriteAllBytes(package, Package((0x0580A2B4u, Png(2)), casp, (0x0580A2B5u, Png(8))));
            var disabled = folder.File("Other.package.disabled");
            File.WriteAllBytes(disabled, Package(casp));
            var analyzer = new ModFileAnalyzer(GameFolder.Logger);

            var result = analyzer.Analyze(package, name + ".package");
            var off = analyzer.Analyze(disabled, "Other.package.disabled");

            var thumbnail = Path.Combine(Constants.ThumbnailDirectoryPath, name + ".png");
            try
            {
                Assert.IsType<PackageMetadata>(result);
                Assert.Equal((name, thumbnail, true), (result.Name, result.ThumbnailPath, result.IsEnabled));
                Assert.Equal(new[] { package }, result.ModulePaths);
                Assert.Null(result.Tags);
                using (var stream = File.OpenRead(thumbnail)) using (var saved = Image.FromStream(stream)) Assert.Equal(8, saved.Width);

                // With no thumbnail resource, ThumbnailPath falls back to the package file type
                // constant. The .disabled suffix both marks the mod disabled and is dropped from
                // its name.
                Assert.Equal(("Other", Constants.TS4PackageFileType, false), (off.Name, off.ThumbnailPath, off.IsEnabled));
                Assert.Equal(new[] { disabled }, off.ModulePaths);
            }
            finally
            {
                // Runs even when an assertion fails, so the thumbnail written outside the
                // temporary folder does not stay behind.
                File.Delete(thumbnail);
            }
        }

        [Fact]
        public void AScriptIsListedByItsPathAndAnUnknownExtensionIsRefused()
        {
            using var folder = new GameFolder();
            var script = folder.File("Tool.ts4script.disabled");
            var analyzer = new ModFileAnalyzer(GameFolder.Logger);

            var result = analyzer.Analyze(script, "Tool.ts4script.disabled");

            Assert.IsType<ScriptMetadata>(result);
            Assert.Equal(("Tool", Constants.TS4ScriptFileType, false), (result.Name, result.ThumbnailPath, result.IsEnabled));
            Assert.Equal(new[] { script }, result.ModulePaths);
            // An extension the analyzer does not know throws instead of returning metadata.
            Assert.Throws<InvalidOperationException>(() => analyzer.Analyze(folder.File("notes.txt"), "notes.txt"));
        }

        private static byte[] Png(int size)
        {
            using (var bitmap = new Bitmap(size, size))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>A version 2 package holding the resources uncompressed, its index last.</summary>
        private static byte[] Package(params (uint Type, byte[] Data)[] resources)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Reserves the 96-byte header, which is filled in once the index position and size
                // are known; resource data therefore starts at offset 96.
                writer.Write(new byte[96]);
                var offsets = new List<uint>();
                foreach (var resource in resources)
                {
                    offsets.Add((uint)stream.Position);
                    writer.Write(resource.Data);
                }
                var index = (uint)stream.Position;
                // The index starts with a 32-bit zero, followed by one 32-byte entry per resource:
                // seven 32-bit values, then two 16-bit ones.
                writer.Write(0u);
                for (var i = 0; i < resources.Length; i++)
                {
                    writer.Write(resources[i].Type);
                    writer.Write(0u);
                    writer.Write(0u);
                    writer.Write((uint)i);
                    writer.Write(offsets[i]);
                    // The first length is written with its top bit set, and the next value repeats
                    // the plain length.
                    writer.Write((uint)resources[i].Data.Length | 0x80000000);
                    writer.Write((uint)resources[i].Data.Length);
                    writer.Write((ushort)0);
                    writer.Write((ushort)1);
                }
                // For three resources the index is 4 + 3 * 32 = 100 bytes.
                var indexSize = (uint)stream.Position - index;
                stream.Position = 0;
                writer.Write(Encoding.ASCII.GetBytes("DBPF"));
                writer.Write(2);
                writer.Write(1);
                // Header fields go at fixed offsets: the resource count at 36, the index size at
                // 44, and the index position at 64, right after the value 3 written at 60.
                stream.Position = 36;
                writer.Write(resources.Length);
                stream.Position = 44;
                writer.Write(indexSize);
                stream.Position = 60;
                writer.Write(3);
                writer.Write(index);
                return stream.ToArray();
            }
        }
    }
}
