/*
 * Runs the modpack services against a real InstallTaskManagerProvider and the real file system,
 * with repositories, the event bus and game strategies as mocks. It covers four cases: importing a
 * wrapped zip through a game strategy, importing a bare zip into a new Stardew modpack, queued
 * deletion, and switching a project named by its project id. Import and delete can return before
 * their queued work ends, so those tests wait on a TaskCompletionSource that a mocked event or
 * strategy call completes, with a ten-second limit. The repository and event mocks are fields, so
 * a test sets them up before Build registers them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.AppService.Modpacks;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Modpacks.Import;
using Dratavo.TechService.Modpacks;
using Dratavo.TechService.Operation;
using Dratavo.Tests.Services;
using ICSharpCode.SharpZipLib.Zip;
using Moq;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Radium.Modpacks
{
    /// <summary>
    /// The modpack API's app services (Dratavo.AppService ModpacksAppService, Dratavo.TechService ModpackInstanceService) resolved
    /// beside ModpacksModule as the program registers them.
    /// </summary>
    public class ModpackAppServiceTests : IDisposable
    {
        /// <summary>
        /// A fresh temporary root per test instance; Dispose deletes it and everything written
        /// under it.
        /// </summary>
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mpapi-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Its two task managers run the queued import and delete work; Dispose shuts both down
        /// before deleting the root.
        /// </summary>
        private readonly InstallTaskManagerProvider _managers = new InstallTaskManagerProvider(new OperationRepository(new RecordingLogger()));
        private readonly Mock<IModpackInstanceRepository> _modpacks = new Mock<IModpackInstanceRepository>();
        private readonly Mock<IGameInstanceRepository> _games = new Mock<IGameInstanceRepository>();
        private readonly Mock<IEventBusService> _events = new Mock<IEventBusService>();

        public void Dispose()
        {
            _managers.AddonInstallTaskManager.Shutdown();
            _managers.MinecraftInstallTaskManager.Shutdown();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds a container with the module, both services and the fixed registrations, then the
        /// test's own registrations through extra. It then adds a mock for each other non-generic
        /// interface taken by the first constructor of either service.
        /// </summary>
        private IContainer Build(Action<ContainerBuilder> extra)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterType<ModpackInstanceService>().As<IModpackInstanceService>().SingleInstance();
            builder.RegisterType<ModpacksAppService>().As<IModpacksAppService>().SingleInstance();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(_managers).As<IInstallTaskManagerProvider>();
            builder.RegisterInstance(_modpacks.Object).As<IModpackInstanceRepository>();
            builder.RegisterInstance(_games.Object).As<IGameInstanceRepository>();
            builder.RegisterInstance(_events.Object).As<IEventBusService>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<Dratavo.Domain.IO.IFileSystemService>();
            // The test's registrations go in before the mock loop below. That loop's
            // PreserveExistingDefaults leaves any registration already made as the one resolved,
            // so a mock only fills an interface nothing else supplies, and as a single instance it
            // is shared by both services.
            extra(builder);
            // What the two services take and the test does not reach is a mock.
            foreach (var type in new[] { typeof(ModpackInstanceService), typeof(ModpacksAppService) }
                .SelectMany(t => t.GetConstructors()[0].GetParameters()).Select(p => p.ParameterType).Where(t => t.IsInterface && !t.IsGenericType).Distinct())
                builder.Register(c => ((Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(type))).Object).As(type).PreserveExistingDefaults().SingleInstance();
            return builder.Build();
        }

        [Fact]
        public async Task AnImportedZipIsUnwrappedForTheGamesImportFlowWhichThenInstallsAppliesAndSaves()
        {
            // Every entry sits in a Pack folder, so manifest.json reaches the strategy at the top
            // of its folder only if the import unwraps that folder.
            var zipPath = Path.Combine(_root, "pack.zip");
            using (var zip = new ZipOutputStream(System.IO.File.Create(zipPath)))
            {
                foreach (var name in new[] { "Pack/manifest.json", "Pack/overrides/config/a.cfg" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] { 123, 125 }, 0, 2);
                    zip.CloseEntry();
                }
            }
            // The same array is expected, unchanged, by the install and override steps verified
            // below.
            var excluded = new[] { "config/a.cfg" };
            var seenManifest = false;
            var completed = new TaskCompletionSource<bool>();
            var strategy = new Mock<IConcreteModpacksImportService>();
            strategy.SetupGet(s => s.GameId).Returns(GameId.Minecraft);
            strategy.SetupGet(s => s.InstallTaskManager).Returns(_managers.MinecraftInstallTaskManager);
            // seenManifest is true only when the folder handed over has manifest.json at its top
            // and the source is the imported zip. The returned id inst-1 is the one the later
            // steps are verified to receive.
            strategy.Setup(s => s.CreateModpackAsync(It.IsAny<IModpackImportTask>(), It.IsAny<DirectoryInfo>(), It.IsAny<FileInfo>()))
                .Callback<IModpackImportTask, DirectoryInfo, FileInfo>((t, folder, source) => seenManifest = System.IO.File.Exists(Path.Combine(folder.FullName, "manifest.json")) && source.FullName == zipPath)
                .ReturnsAsync("inst-1");
            // Completion publishing ends the wait below.
            strategy.Setup(s => s.PublishCompletionAsync(It.IsAny<IModpackImportTask>(), It.IsAny<DirectoryInfo>(), It.IsAny<string>(), It.IsAny<InstallTaskCompletedEventArgs>()))
                .Callback(() => completed.TrySetResult(true)).Returns(Task.CompletedTask);
            using var container = Build(b => b.RegisterInstance(strategy.Object).As<IConcreteModpacksImportService>());
            var service = container.Resolve<IModpackInstanceService>();
            // The instance is dropped at once, so only its constructor's effect matters to the
            // import.
            new Dratavo.Compression.Zip.ZipUtils(new RecordingSentry());

            // The call can return before the strategy steps run, hence the wait on completed.
            await service.ImportModpackAsync((int)GameId.Minecraft, zipPath, true, excluded);
            // WhenAny yields whichever task finishes first; if the ten-second delay wins,
            // Assert.Same fails instead of the test hanging.
            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromSeconds(10))));

            Assert.True(seenManifest);
            strategy.Verify(s => s.InstallProjectsAsync(It.IsAny<IModpackImportTask>(), It.IsAny<DirectoryInfo>(), excluded, "inst-1"));
            strategy.Verify(s => s.ApplyManifestOverridesAsync(It.IsAny<IModpackImportTask>(), It.IsAny<DirectoryInfo>(), excluded, "inst-1"));
            strategy.Verify(s => s.SaveToDiskAsync(It.IsAny<IModpackImportTask>(), "inst-1"));
            // The source zip is gone once the import completes.
            Assert.False(System.IO.File.Exists(zipPath));
        }

        [Fact]
        public async Task AStardewZipGoesToTheGenericImportWhichAddsAModpackInstallingTheManifestsMods()
        {
            var zipPath = Path.Combine(_root, "valley.zip");
            using (var zip = new ZipOutputStream(System.IO.File.Create(zipPath)))
            {
                // A bare manifest with no wrapping folder naming one required file, project 7 file
                // 11, which the repository mocks below resolve.
                var manifest = System.Text.Encoding.UTF8.GetBytes("{\"manifestType\":\"modpack\",\"name\":\"Valley Pack\",\"author\":\"checker\",\"gameId\":669,\"overrides\":\"overrides\",\"files\":[{\"projectID\":7,\"fileID\":11,\"required\":true}]}");
                zip.PutNextEntry(new ZipEntry("manifest.json"));
                zip.Write(manifest, 0, manifest.Length);
                zip.CloseEntry();
            }
            var file = File(11, new DateTime(2026, 1, 1));
            var projects = new Mock<Dratavo.Domain.Projects.IProjectRepository>();
            projects.Setup(p => p.GetProjectFilesAsync(It.IsAny<IEnumerable<Dratavo.Domain.Projects.ModFilePair>>())).ReturnsAsync(new[] { file });
            projects.Setup(p => p.GetProjectByIdAsync(7, true, false)).ReturnsAsync(Project(7, (int)GameId.StardewValley, file));
            var installs = new Mock<IInstallTaskFactory>();
            installs.Setup(f => f.CreateProjectInstallTask(It.IsAny<IInstallTask>(), It.IsAny<Dratavo.Domain.Projects.Project>(), It.IsAny<string>(), 7, 11, 0, false, true))
                .Returns(new Mock<IInstallTask>().Object);
            var content = new Mock<Dratavo.Domain.Settings.IModSettingsService>();
            content.Setup(c => c.GetAppContentPath()).Returns(_root);
            var games = new Mock<Dratavo.Domain.Games.Specifications.IGameSpecificationsService>();
            // Moq sets up the chained call, returning a mocked specification whose
            // DefaultContentFolderName is stardew-valley.
            games.Setup(g => g.GetGameSpecifications(GameId.StardewValley).DefaultContentFolderName).Returns("stardew-valley");
            ModpackInstance added = null;
            // AddModpack hands the new instance to added. GetModpack returns it through a lambda,
            // so later lookups see it once it exists.
            _modpacks.Setup(r => r.AddModpack(It.IsAny<ModpackInstance>(), true, true)).Callback<ModpackInstance, bool, bool>((m, save, publish) => added = m);
            _modpacks.Setup(r => r.GetModpack(It.IsAny<string>())).Returns(() => added);
            var installed = new TaskCompletionSource<bool>();
            // ModpackInstalledEvent is what this test waits for.
            _events.Setup(e => e.Publish(It.IsAny<ModpackInstalledEvent>(), default)).Callback(() => installed.TrySetResult(true));
            using var container = Build(b =>
            {
                b.RegisterModule<Dratavo.Plugin.Mappers.MappersModule>();
                b.RegisterType<Dratavo.TechService.IO.PathExService>().As<Dratavo.Domain.IO.IPathExService>();
                b.RegisterInstance(projects.Object).As<Dratavo.Domain.Projects.IProjectRepository>();
                b.RegisterInstance(installs.Object).As<IInstallTaskFactory>();
                b.RegisterInstance(content.Object).As<Dratavo.Domain.Settings.IModSettingsService>();
                b.RegisterInstance(games.Object).As<Dratavo.Domain.Games.Specifications.IGameSpecificationsService>();
            });
            new Dratavo.Compression.Zip.ZipUtils(new RecordingSentry());

            await container.Resolve<IModpackInstanceService>().ImportModpackAsync((int)GameId.StardewValley, zipPath, false, Array.Empty<string>());
            Assert.Same(installed.Task, await Task.WhenAny(installed.Task, Task.Delay(TimeSpan.FromSeconds(10))));

            Assert.Equal(("Valley Pack", GameId.StardewValley), (added.Name, added.GameId));
            // The mods folder is built from the content path, the game's content folder name,
            // modpacks, the manifest's name and mods: _root/stardew-valley/modpacks/Valley
            // Pack/mods.
            Assert.Equal(Path.Combine(_root, "stardew-valley", "modpacks", "Valley Pack", "mods"), added.ModsDirectory.FullName);
            Assert.True(added.ModsDirectory.Exists);
            // The install task is created for the new modpack's id with project 7 and file 11 from
            // the manifest.
            installs.Verify(f => f.CreateProjectInstallTask(It.IsAny<IInstallTask>(), It.IsAny<Dratavo.Domain.Projects.Project>(), added.Id, 7, 11, 0, false, true));
        }

        [Fact]
        public async Task DeletingAModpackQueuesTheRemovalOfItsFolderAndRecordAndAnUnknownIdFails()
        {
            // The folder holds a file, so deletion has to remove content and not only an empty
            // folder.
            var folder = Directory.CreateDirectory(Path.Combine(_root, "pack"));
            System.IO.File.WriteAllText(Path.Combine(folder.FullName, "mods.txt"), "x");
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, folder.FullName, GameId.StardewValley, 42, null, null, true, null);
            _modpacks.Setup(r => r.GetModpack("pack")).Returns(modpack);
            _modpacks.Setup(r => r.TryGet("pack", out modpack)).Returns(true);
            var deleted = new TaskCompletionSource<bool>();
            _events.Setup(e => e.Publish(It.IsAny<DeleteModpackCompletedEvent>(), default)).Callback(() => deleted.TrySetResult(true));
            // ElectronSettingsManager keeps a static instance, so a fresh one is set for the test
            // and the previous one restored in finally, even if an assert fails.
            var previous = ElectronSettingsManager.Instance;
            ElectronSettingsManager.SetInstance(new ElectronSettingsManager());
            try
            {
                using var container = Build(b => { });
                var service = container.Resolve<IModpackInstanceService>();

                // The call can return before the removal runs; the completion event ends the wait
                // below.
                await service.DeleteModpackAsync("pack", false, null);
                Assert.Same(deleted.Task, await Task.WhenAny(deleted.Task, Task.Delay(TimeSpan.FromSeconds(10))));
                Assert.False(Directory.Exists(folder.FullName));
                _modpacks.Verify(r => r.DeleteModpack("pack"));

                // An id that names no instance fails at once, before anything is queued.
                var unknown = await Assert.ThrowsAnyAsync<Exception>(() => service.DeleteModpackAsync("none", true, null));
                // GetBaseException unwraps any wrapping exception down to the InvalidDataException
                // underneath.
                Assert.IsType<InvalidDataException>(unknown.GetBaseException());
            }
            finally
            {
                ElectronSettingsManager.SetInstance(previous);
            }
        }

        [Fact]
        public void AProjectNamedByItsProjectIdIsSwitchedAndTheModpackSaved()
        {
            var file = File(7, new DateTime(2024, 1, 1));
            var project = Installed(Project(7, (int)GameId.StardewValley, file), file);
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, "/packs/pack", GameId.StardewValley, 1, null, new[] { project }, true, null);
            _modpacks.Setup(r => r.GetModpack("pack")).Returns(modpack);
            _modpacks.Setup(r => r.TryGet("pack", out modpack)).Returns(true);
            var enabler = new Mock<IProjectEnablerService>();
            using var container = Build(b => b.RegisterInstance(enabler.Object).As<IProjectEnablerService>());
            var service = container.Resolve<IModpacksAppService>();

            // 7 is the project id rather than the installed instance's id, and the service finds
            // the installed project from it before calling the enabler.
            service.EnableOrDisableProject((int)GameId.StardewValley, "pack", 7, false);

            // The enabler gets the modpack's full installed list and its mods folder, and the
            // modpack repository is then saved.
            enabler.Verify(e => e.ChangeProjectActiveState(GameId.StardewValley, "pack", project, modpack.InstalledProjects, false, modpack.ModsDirectory.FullName));
            _modpacks.Verify(r => r.SaveToDisk());
            // A failing change reaches the caller, which reports it per project.
            Assert.ThrowsAny<Exception>(() => service.ChangeProjectActiveState((int)GameId.StardewValley, Guid.NewGuid().ToString(), "x", true));
        }
    }
}
