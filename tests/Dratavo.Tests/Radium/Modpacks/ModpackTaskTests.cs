/*
 * Resolves the change-state, launch and delete task factories from ModpacksModule, with mocked
 * repositories and services, and runs each task at once through RunImmediatelyAsync. Each test
 * then checks the calls the task makes and the events it publishes. Every test builds its own
 * container, so no registration or mock setup carries over between tests.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Launch;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Tests.Services;
using Moq;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Radium.Modpacks
{
    public class ModpackTaskTests
    {
        [Fact]
        public async Task AModpackProjectIsSwitchedInTheModsFolderAndAnUnknownInstanceFails()
        {
            // The task below is handed the installed project's InstanceID as a string.
            var file = File(7, new DateTime(2024, 1, 1));
            var project = Installed(Project(7, (int)GameId.StardewValley, file), file);
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, "/packs/pack", GameId.StardewValley, 1, null, new[] { project }, true, null);
            var modpacks = new Mock<IModpackInstanceRepository>();
            // Only pack is set up for TryGet; the loose mock returns false for any other id.
            modpacks.Setup(r => r.TryGet("pack", out modpack)).Returns(true);
            var enabler = new Mock<IProjectEnablerService>();

            var builder = new ContainerBuilder();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(modpacks.Object).As<IModpackInstanceRepository>();
            builder.RegisterInstance(new Mock<IGameInstanceRepository>().Object).As<IGameInstanceRepository>();
            builder.RegisterInstance(enabler.Object).As<IProjectEnablerService>();
            using var container = builder.Build();
            var factory = container.Resolve<IChangeProjectActiveStateTaskFactory>();

            await factory.ChangeProjectActiveStateTask(null, (int)GameId.StardewValley, "pack", project.InstanceID.ToString(), false).RunImmediatelyAsync();
            // The enabler receives the modpack's game, id, the matched project, the whole
            // installed list and the mods folder path.
            enabler.Verify(e => e.ChangeProjectActiveState(GameId.StardewValley, "pack", project, modpack.InstalledProjects, false, modpack.ModsDirectory.FullName));

            // A random Guid names no modpack, so running the task fails with exactly Exception,
            // since Assert.ThrowsAsync accepts no subclass.
            var unknown = factory.ChangeProjectActiveStateTask(null, (int)GameId.StardewValley, Guid.NewGuid().ToString(), "x", true);
            await Assert.ThrowsAsync<Exception>(() => unknown.RunImmediatelyAsync());
        }

        [Fact]
        public async Task ALaunchInstallsTheModpackProjectsPrerequisitesThenStartsTheGamesLauncher()
        {
            var guid = Guid.NewGuid();
            // The game instance supplies the Stardew type, the Guid the lookup uses and the
            // install path the launcher must get.
            var game = new Mock<IGameInstance>();
            game.SetupGet(g => g.GameTypeID).Returns((int)GameId.StardewValley);
            game.SetupGet(g => g.Guid).Returns(guid);
            game.SetupGet(g => g.InstallPath).Returns("/games/sdv");
            var games = new Mock<IGameInstanceRepository>();
            // The game is found only by the Guid's string form, the same string passed to the
            // launch task.
            games.Setup(r => r.Get(guid.ToString())).Returns(game.Object);
            // 42 is the project id the prerequisites task has to be created for.
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, "/packs/pack", GameId.StardewValley, 42, null, null, true, null);
            var modpacks = new Mock<IModpackInstanceRepository>();
            modpacks.Setup(r => r.TryGet("pack", out modpack)).Returns(true);
            var prerequisites = new Mock<IInstallTask>();
            // Running the prerequisites task completes with null rather than failing.
            prerequisites.Setup(t => t.RunImmediatelyAsync()).ReturnsAsync((object)null);
            var tasks = new Mock<IInstallTaskFactory>();
            tasks.Setup(f => f.CreateProjectPrerequisitesInstallTask(It.IsAny<IInstallTask>(), GameId.StardewValley, guid.ToString(), 42)).Returns(prerequisites.Object);
            var launcher = new Mock<IModpackLauncher>();
            var launchers = new Mock<IModpackLauncherFactory>();
            // The launcher is chosen by game id, and only the Stardew id is set up.
            launchers.Setup(f => f.Create(GameId.StardewValley)).Returns(launcher.Object);
            var events = new Mock<IEventBusService>();

            var builder = new ContainerBuilder();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(modpacks.Object).As<IModpackInstanceRepository>();
            builder.RegisterInstance(games.Object).As<IGameInstanceRepository>();
            builder.RegisterInstance(tasks.Object).As<IInstallTaskFactory>();
            builder.RegisterInstance(launchers.Object).As<IModpackLauncherFactory>();
            builder.RegisterInstance(events.Object).As<IEventBusService>();
            using var container = builder.Build();

            // Launches pack on the game found by the Guid. The verifies below check the
            // prerequisites run, the launch with the install path and the completion event, but
            // not their order.
            await container.Resolve<ILaunchModpackTaskFactory>().LaunchModpackTask(null, "pack", guid.ToString()).RunImmediatelyAsync();

            prerequisites.Verify(t => t.RunImmediatelyAsync());
            launcher.Verify(l => l.Launch("pack", "/games/sdv"));
            events.Verify(e => e.Publish(It.Is<LaunchModpackCompletedEvent>(x => x != null), default));
        }
    
        [Fact]
        public async Task DeletingAModpackRemovesItsFolderAndRecordAndReportsSuccess()
        {
            // The folder lies directly under the system temp path, so finally removes it if the
            // task did not.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pack-" + Guid.NewGuid().ToString("N")));
            System.IO.File.WriteAllText(Path.Combine(folder.FullName, "mods.txt"), "x");
            // 42 is the modpack project id the completed event has to report.
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, folder.FullName, GameId.StardewValley, 42, null, null, true, null);
            var modpacks = new Mock<IModpackInstanceRepository>();
            modpacks.Setup(r => r.TryGet("pack", out modpack)).Returns(true);
            var events = new Mock<IEventBusService>();
            // The static settings instance is replaced for the test and put back in finally.
            var previous = ElectronSettingsManager.Instance;
            ElectronSettingsManager.SetInstance(new ElectronSettingsManager());
            try
            {
                var builder = new ContainerBuilder();
                builder.RegisterModule<ModpacksModule>();
                builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
                builder.RegisterInstance(modpacks.Object).As<IModpackInstanceRepository>();
                builder.RegisterInstance(events.Object).As<IEventBusService>();
                builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<Dratavo.Domain.IO.IFileSystemService>();
                using var container = builder.Build();

                await container.Resolve<IModpackTaskFactory>().DeleteModpackTask(null, "pack", Guid.NewGuid().ToString()).RunImmediatelyAsync();

                Assert.False(Directory.Exists(folder.FullName));
                modpacks.Verify(r => r.DeleteModpack("pack"));
                // The event has to carry the modpack id, project id 42 and the reason Successful.
                events.Verify(e => e.Publish(It.Is<DeleteModpackCompletedEvent>(x => x.ModpackId == "pack" && x.ModpackProjectId == 42 && x.Reason == "Successful"), default));
            }
            finally
            {
                ElectronSettingsManager.SetInstance(previous);
                // Removes the folder only when the task left it, as after a failed run.
                if (folder.Exists) folder.Delete(true);
            }
        }
    }
}
