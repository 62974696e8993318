/*
 * Builds an Autofac container from the Stardew Valley, modpacks and compression modules plus
 * mocked repositories, then drives IModpacksExportService against a modpack laid out in a per-test
 * temp folder. The constructor writes one managed mod folder and one user file under mods and
 * describes the pack with a single installed project. One test inspects the export tree. The other
 * passes that tree back as the export's root node and opens the resulting zip to check its entries
 * and manifest. Dispose disposes the container, shuts down both install task managers and removes
 * the folder.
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
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.TechService.Operation;
using Dratavo.Tests.Services;
using ICSharpCode.SharpZipLib.Zip;
using ZipEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;
using Moq;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Radium.Modpacks
{
    /// <summary>
    /// A Stardew Valley modpack's export tree and export through Dratavo.Domain's IModpacksExportService, with the
    /// game's export service and strategy as StardewValleyModule registers them.
    /// </summary>
    public class StardewValleyModpackExportTests : IDisposable
    {
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "svexp-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Kept in a field rather than only registered, so Dispose can shut down its addon and
        /// Minecraft task managers after the container is gone.
        /// </summary>
        private readonly InstallTaskManagerProvider _managers = new InstallTaskManagerProvider(new OperationRepository(new RecordingLogger()));
        private readonly IContainer _container;

        public StardewValleyModpackExportTests()
        {
            // The pack holds one managed mod (module folder "mod" of project 7) and a file of the user's.
            var file = File(11, new DateTime(2026, 1, 1));
            // The disk holds mods/mod/manifest.json, which belongs to installed project 7, and
            // mods/notes.txt, which no installed project accounts for.
            Directory.CreateDirectory(Path.Combine(_root, "mods", "mod"));
            System.IO.File.WriteAllText(Path.Combine(_root, "mods", "mod", "manifest.json"), "{}");
            System.IO.File.WriteAllText(Path.Combine(_root, "mods", "notes.txt"), "mine");
            // The pack's install path is _root, and its only installed entry pairs project 7 with
            // file 11. The tests tell the two items under mods apart by this entry.
            var pack = new ModpackInstance("pack", "Valley Pack", new[] { new ProjectAuthor(-1, "checker") }, "1.6", null, null, _root,
                GameId.StardewValley, 0, null, new[] { Installed(Project(7, (int)GameId.StardewValley, file), file) }, true, null);
            var modpacks = new Mock<IModpackInstanceRepository>();
            modpacks.Setup(m => m.GetModpack("pack")).Returns(pack);
            var projects = new Mock<IProjectRepository>();
            // Any lookup of file pairs returns file 11, so the export can resolve project 7's file
            // whatever pairs it asks for.
            projects.Setup(p => p.GetProjectFilesAsync(It.IsAny<IEnumerable<ModFilePair>>())).ReturnsAsync(new[] { file });

            // The container holds the real game, modpack and compression modules. Logging, Sentry,
            // operations and the repositories are registered as instances or mocks.
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Games.StardewValley.StardewValleyModule>();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterModule<Dratavo.Compression.CompressionModule>();
            builder.RegisterInstance(new RecordingSentry()).As<Dratavo.Common.Sentry.ISentryService>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            builder.RegisterInstance(_managers).As<IInstallTaskManagerProvider>();
            builder.RegisterInstance(new OperationRepository(new RecordingLogger())).As<IOperationRepository>();
            builder.RegisterInstance(new Mock<IProjectOperationTracker>().Object).As<IProjectOperationTracker>();
            builder.RegisterInstance(projects.Object).As<IProjectRepository>();
            builder.RegisterInstance(modpacks.Object).As<IModpackInstanceRepository>();
            _container = builder.Build();
        }

        /// <summary>
        /// The container is disposed first, then the task managers are shut down, and the temp
        /// folder is deleted last so nothing is still writing into it.
        /// </summary>
        public void Dispose()
        {
            _container.Dispose();
            _managers.AddonInstallTaskManager.Shutdown();
            _managers.MinecraftInstallTaskManager.Shutdown();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Resolves the export service and builds the tree for the Stardew Valley game id and pack
        /// id "pack", which the modpack mock answers.
        /// </summary>
        private Task<ExportModpackItem> Tree() => _container.Resolve<IModpacksExportService>().GetExportTreeAsync((int)GameId.StardewValley, "pack");

        [Fact]
        public async Task TheExportTreeSelectsTheModsFolderAndTellsTheManagedModFromTheUsersFile()
        {
            // Single throws unless exactly one child is named "mods", so a missing or duplicated
            // folder fails here.
            var mods = (await Tree()).Children.Single(c => c.Name == "mods");

            Assert.True(mods.IsSelected);
            // The folder of installed project 7 is known. The user's notes.txt is flagged unknown.
            Assert.Equal(false, mods.Children.Single(c => c.Name == "mod").IsUnknown);
            Assert.Equal(true, mods.Children.Single(c => c.Name == "notes.txt").IsUnknown);
        }

        [Fact]
        public async Task TheExportZipsAManifestListingTheModsAndTheUsersFilesAsOverrides()
        {
            var zipPath = Path.Combine(_root, "valley.zip");

            // The object initializer awaits Tree before ExportModpack runs, so the tree is built
            // before valley.zip exists inside _root and cannot contain it.
            await _container.Resolve<IModpacksExportService>().ExportModpack((int)GameId.StardewValley, new ExportModpackCommand
            {
                ModpackId = "pack", TargetPath = zipPath, PackageName = "Valley Pack", PackageVersion = "1.0.0", RootNode = await Tree()
            });

            using var zip = new ZipFile(zipPath);
            // Only file entries are kept. Backslashes become forward slashes and the names are
            // sorted, so the comparison holds whatever separator or entry order the zip uses.
            var names = zip.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => e.Name.Replace('\\', '/')).OrderBy(n => n).ToArray();
            // The managed mod is listed in the manifest rather than copied. The unknown notes.txt
            // goes under overrides with its mods path kept.
            Assert.Equal(new[] { "manifest.json", "modlist.html", "overrides/mods/notes.txt" }, names);
            // Manifest.LoadFile reads from a path, so the entry is first written to disk by
            // Extract.
            var manifest = Manifest.LoadFile<Dratavo.Radium.Modpacks.Models.ModpackInstanceManifestModel>(Extract(zip, "manifest.json"));
            Assert.Equal(("Valley Pack", (int)GameId.StardewValley), (manifest.Name, manifest.GameId));
            // The single manifest file entry must reference project 7 and file 11, the pair from
            // the installed entry.
            Assert.Equal((7, 11), (manifest.Files.Single().ProjectID, manifest.Files.Single().FileID));
        }

        /// <summary>
        /// Copies entry `name` to _root/name, truncating any existing file there, and returns that
        /// path. Dispose removes it along with the rest of the folder.
        /// </summary>
        private string Extract(ZipFile zip, string name)
        {
            var path = Path.Combine(_root, name);
            using (var input = zip.GetInputStream(zip.GetEntry(name)))
            using (var output = System.IO.File.Create(path))
                input.CopyTo(output);
            return path;
        }
    }
}
