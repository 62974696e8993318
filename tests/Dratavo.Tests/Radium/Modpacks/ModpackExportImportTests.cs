/*
 * Covers both directions of a modpack zip. An export task from ModpacksModule, with a stub Stardew
 * strategy, writes the selected files as overrides beside the manifest and image.
 * ModpacksImportService reads the override file list out of a zip whose content sits in a wrapping
 * folder. Each test instance works in its own temporary root, deleted on dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Modpacks.Export;
using Dratavo.Radium.Modpacks.Import;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Tests.Services;
using ICSharpCode.SharpZipLib.Zip;
using ZipEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;
using Moq;
using Xunit;

namespace Dratavo.Tests.Radium.Modpacks
{
    public class ModpackExportImportTests : IDisposable
    {
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mp-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Writes text at a path under the root, creating any missing folders, and returns the full
        /// path.
        /// </summary>
        private string Write(string relativePath, string text = "x")
        {
            var path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>The game's side of an export: writes the manifest it is handed and picks the selected, enabled files.</summary>
        private class GameExportStrategy : IConcreteExportStrategy
        {
            /// <summary>
            /// Set by BuildManifestAsync so the test can check afterwards that the export removed
            /// its temporary folder.
            /// </summary>
            public string TempDir;
            public GameId GameId => GameId.StardewValley;
            /// <summary>
            /// options.txt is excluded whatever the instance.
            /// </summary>
            public string[] GetExcludedFiles(string instanceId) => new[] { "options.txt" };

            public Task<ManifestBuildResult> BuildManifestAsync(string instanceId, ExportModpackSelectionItem selectionRoot, string tempDir, string profileName, string packageVersion, string imagePath, int? recommendedRam = null)
            {
                TempDir = tempDir;
                // Writes whatever name and image path it is handed, so the test can read back the
                // image path the export chose.
                File.WriteAllText(Path.Combine(tempDir, "manifest.json"), "{\"name\":\"" + profileName + "\",\"image\":\"" + imagePath + "\"}");
                return Task.FromResult(new ManifestBuildResult { Files = new List<ManifestResource>(), ManifestFilename = "manifest.json" });
            }

            /// <summary>
            /// Keeps each node of the tree, root included, whose IsSelected is true and IsDisabled
            /// false.
            /// </summary>
            public List<ExportModpackSelectionItem> SelectOverrideTargets(string instanceId, ExportModpackSelectionItem selectionRoot, bool excludeJarsFromOverrides = false)
                => new[] { selectionRoot }.SelectMany(Flatten).Where(i => i.IsSelected == true && !i.IsDisabled).ToList();

            private static IEnumerable<ExportModpackSelectionItem> Flatten(ExportModpackSelectionItem item)
                => new[] { item }.Concat(item.Children.SelectMany(Flatten));

            public Task TrackTaskProgressAsync(string instanceId, IInstallTask task) => Task.CompletedTask;
        }

        [Fact]
        public async Task ExportZipsTheSelectedFilesAsOverridesWithManifestAndImage()
        {
            var install = Path.Combine(_root, "instance") + Path.DirectorySeparatorChar;
            var config = Write("instance/config/a.cfg");
            var jar = Write("instance/mods/x.jar");
            var options = Write("instance/options.txt");
            var image = Write("icon.png", "png");
            var selection = new ExportModpackSelectionItem("instance", install);
            // All three files start selected; the export itself unselects or disables some, which
            // is checked at the end.
            foreach (var path in new[] { config, jar, options })
            {
                selection.Children.Add(new ExportModpackSelectionItem(Path.GetFileName(path), path) { IsSelected = true });
            }
            var project = new Mock<IProjectInstance>();
            project.SetupGet(p => p.InstalledFilePath).Returns(jar);
            var strategy = new GameExportStrategy();

            var builder = new ContainerBuilder();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterModule<Dratavo.Compression.CompressionModule>();
            builder.RegisterInstance(new RecordingSentry()).As<Dratavo.Common.Sentry.ISentryService>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            builder.RegisterInstance(new Mock<IProjectRepository>().Object).As<IProjectRepository>();
            builder.RegisterInstance(new Mock<IModpackInstanceRepository>().Object).As<IModpackInstanceRepository>();
            builder.RegisterInstance(strategy).As<IConcreteExportStrategy>();
            using var container = builder.Build();

            var zipPath = Path.Combine(_root, "pack.zip");
            // The task writes the zip at zipPath and returns that path.
            var task = container.Resolve<IModpackTaskFactory>().CreateExportModpackTask(
                install, GameId.StardewValley, new[] { project.Object }, "id", selection, zipPath, "Pack", "1.0", image);
            Assert.Equal(zipPath, await task.RunImmediatelyAsync());

            using (var zip = new ZipFile(zipPath))
            {
                // Entry names are turned to forward slashes and sorted, so the comparison does not
                // depend on the separator or order the zip stores.
                var names = zip.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => e.Name.Replace('\\', '/')).OrderBy(n => n).ToArray();
                // Only config/a.cfg lands under overrides, because the jar and options.txt are
                // left out. The image goes to profileImage, and modlist.html is added beside the
                // manifest.
                Assert.Equal(new[] { "manifest.json", "modlist.html", "overrides/config/a.cfg", "profileImage/icon.png" }, names);
                using var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("manifest.json")));
                // The manifest got the image's path inside the zip, not its path on disk.
                Assert.Contains("\"image\":\"profileImage/icon.png\"", reader.ReadToEnd());
            }
            // A project's own file is left to the manifest; an excluded name is also unselected.
            Assert.True(selection.Children[1].IsDisabled);
            Assert.False(selection.Children[2].IsSelected);
            // The strategy's temporary folder is gone after the export.
            Assert.False(Directory.Exists(strategy.TempDir));
        }

        [Fact]
        public void ZipInfoListsOverrideFilesUnderTheWrappingFolderAndManifestOverridesName()
        {
            var zipPath = Path.Combine(_root, "import.zip");
            using (var zip = new ZipOutputStream(File.Create(zipPath)))
            {
                void Add(string name, string text = "x")
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                    zip.CloseEntry();
                }
                // The manifest names extra as its overrides folder, so files under Pack/extra are
                // listed relative to it and those under Pack/overrides are not.
                Add("Pack/manifest.json", "{\"manifestType\":\"modpack\",\"overrides\":\"extra\"}");
                Add("Pack/extra/config/b.cfg");
                Add("Pack/extra/A.txt");
                Add("Pack/overrides/ignored.txt");
                // A macOS metadata entry, which must not appear in the list.
                Add("__MACOSX/Pack/._manifest.json");
            }
            var service = new ModpacksImportService(new Dratavo.TechService.IO.FileSystemService());

            var info = service.GetModpackZipInfo(zipPath);

            // Paths use forward slashes and drop the Pack/extra prefix.
            Assert.Equal(new[] { "A.txt", "config/b.cfg" }, info.Files);
            // A missing file throws exactly Exception, since Assert.Throws accepts no subclass.
            Assert.Throws<Exception>(() => service.GetModpackZipInfo(Path.Combine(_root, "missing.zip")));
        }
    }
}
