/*
 * Exercises FileArchiveService zipping and extraction, FileSystemService copy and replace, and
 * PathExService's choice of a free folder name, all inside a fresh temp folder per test. The Write
 * helper creates files with their parent folders. The constructor creates the folder and builds
 * ZipUtils before any archive call. Dispose removes the folder and ignores IO errors.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Domain.IO;
using Dratavo.TechService.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Dratavo.Tests.Services
{
    public class FileOperationsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dratavo-files-" + Guid.NewGuid().ToString("N"));

        public FileOperationsTests()
        {
            Directory.CreateDirectory(_dir);
            // The program's CompressionModule builds ZipUtils when the container starts.
            new Dratavo.Compression.Zip.ZipUtils(new RecordingSentry());
        }

        /// <summary>
        /// Creates any missing parent folders, writes the text, and returns the full path.
        /// </summary>
        private string Write(string relative, string text)
        {
            var path = Path.Combine(_dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ZippedFolderExtractsWithoutTheExcludedEntries()
        {
            Write("src/mod/readme.txt", "hello");
            Write("src/debug.log", "noise");
            var archive = new FileArchiveService();
            var zip = Path.Combine(_dir, "out.zip");

            archive.ZipFolder(Path.Combine(_dir, "src"), zip);
            // The exclusion list holds regular expressions. \.log$ drops debug.log, leaving
            // mod/readme.txt as the single extracted entry with its subfolder kept.
            var extracted = archive.ExtractFile(zip, Path.Combine(_dir, "dest"), new[] { @"\.log$" }).ToList();

            Assert.Single(extracted);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(_dir, "dest", "mod", "readme.txt")));
            Assert.False(File.Exists(Path.Combine(_dir, "dest", "debug.log")));
        }

        [Fact]
        public void ExtractRefusesEntriesThatLeaveTheTargetFolder()
        {
            // The single entry "../evil.txt" would resolve outside dest into _dir itself.
            var zip = Path.Combine(_dir, "evil.zip");
            using (var stream = new ZipOutputStream(File.Create(zip)))
            {
                stream.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("../evil.txt"));
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }

            // Extraction must throw IOException, and the check below confirms nothing was written
            // outside dest.
            Assert.Throws<IOException>(() => new FileArchiveService().ExtractFile(zip, Path.Combine(_dir, "dest")));
            Assert.False(File.Exists(Path.Combine(_dir, "evil.txt")));
        }

        [Fact]
        public void CopyToAFolderAndCopyToAPathFollowTheirOwnRules()
        {
            IFileSystemService files = new FileSystemService();
            var source = Write("a/file.txt", "content");

            // CopyFileToFolder returns only the file name and puts the copy inside the folder
            // under that name.
            Assert.Equal("file.txt", files.CopyFileToFolder(source, Path.Combine(_dir, "folder")));
            Assert.True(File.Exists(Path.Combine(_dir, "folder", "file.txt")));

            var target = Path.Combine(_dir, "deep", "renamed.txt");
            // CopyFile returns the full target path, creating the missing "deep" folder and using
            // the new name.
            Assert.Equal(target, files.CopyFile(source, target));
            Assert.Equal("content", File.ReadAllText(target));

            var replacement = Write("b/new.txt", "new");
            // Replace moves the replacement over the target, so the target holds "new" and the
            // replacement file no longer exists.
            files.Replace(replacement, target);
            Assert.Equal("new", File.ReadAllText(target));
            Assert.False(File.Exists(replacement));
        }

        [Fact]
        public void AvailableFolderPathSkipsTakenNamesAndCreatesNothing()
        {
            var paths = new PathExService();
            Directory.CreateDirectory(Path.Combine(_dir, "Pack"));
            // A file named "Pack (1)" blocks that name just as the folder "Pack" does, so the
            // first free name is "Pack (2)".
            Write("Pack (1)", "a file counts as taken too");

            Assert.Equal(Path.Combine(_dir, "Pack (2)"), paths.GetAvailableFolderPath(_dir, "Pack"));
            // The method only returns a path and does not create the folder.
            Assert.False(Directory.Exists(Path.Combine(_dir, "Pack (2)")));
            Assert.Equal(Path.Combine(_dir, "Other"), paths.GetAvailableFolderPath(_dir, "Other"));
            // A name made only of whitespace yields null instead of a path.
            Assert.Null(paths.GetAvailableFolderPath(_dir, " "));
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
