/*
 * Builds game containers from the program's modules around mocked repositories and checks what
 * they register and do. The first test reads a game specification, the set of clonable instance
 * adapters and the games that have a prerequisites service. It then checks that one of those
 * services installs only for a project in the right category. The second test puts a shell script
 * where the installer is expected and checks the arguments it runs with; the third checks when the
 * detector stops reporting a missing prerequisite.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Settings;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Radium.Games.Instance;
using Moq;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class CatalogAndPrerequisitesTests
    {
        [Fact]
        public async Task TheCatalogueRegistersEachGameAndItsUe4ssPrerequisitesForItsLuaModsOnly()
        {
            using var folder = new GameFolder();
            var instances = new Mock<IGameInstanceRepository>();
            // The instance repository hands out this folder's mock instance for the id used below.
            instances.Setup(r => r.Get("palworld")).Returns(folder.Instance.Object);
            var projects = new Mock<IProjectRepository>();
            // Projects 1 and 2 differ only in GameCategoryId, so the install decision below rests
            // on the category alone.
            projects.Setup(r => r.GetProjectByIdAsync(1, true, false)).ReturnsAsync(new Project { CategorySection = new CategorySection { GameCategoryId = 6839 } });
            projects.Setup(r => r.GetProjectByIdAsync(2, true, false)).ReturnsAsync(new Project { CategorySection = new CategorySection { GameCategoryId = 6830 } });
            var ue4ss = new Mock<IUE4SSManagementService>();
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Games.Core.CoreModule>();
            builder.RegisterModule<Dratavo.Games.Catalog.CatalogModule>();
            builder.RegisterType<GameSpecificationsService>().As<IGameSpecificationsService>();
            builder.RegisterInstance(GameFolder.Logger).As<ILogger>();
            builder.RegisterInstance(instances.Object).As<IGameInstanceRepository>();
            builder.RegisterInstance(projects.Object).As<IProjectRepository>();
            builder.RegisterInstance(ue4ss.Object).As<IUE4SSManagementService>();
            var container = builder.Build();

            var specs = container.Resolve<IGameSpecificationsService>();
            Assert.Equal("Solarpunk", specs.GetGameSpecifications(GameId.Solarpunk).DefaultContentFolderName);
            // Ids are sorted on both sides, so registration order does not matter.
            Assert.Equal(new[] { 85196, 99078, 99704, 101611, 104883, 104924 },
                container.Resolve<IEnumerable<IClonableGameInstanceGameAdapter>>().Select(a => a.GameId).OrderBy(i => i));
            // ToDictionary would throw if two services were registered for one game.
            var prerequisites = container.Resolve<IEnumerable<IConcreteProjectPrerequisitesService>>().ToDictionary(p => p.GameId);
            Assert.Equal(new[] { GameId.Palworld, GameId.Windrose, GameId.Subnautica2, GameId.RSDragonwilds }.OrderBy(g => g), prerequisites.Keys.OrderBy(g => g));

            await prerequisites[GameId.Palworld].InstallPrerequisites("palworld", 2);
            // Project 2's category triggers no install.
            ue4ss.Verify(m => m.InstallAsync(It.IsAny<string>(), It.IsAny<Ue4ssLayout>(), It.IsAny<string>()), Times.Never);
            await prerequisites[GameId.Palworld].InstallPrerequisites("palworld", 1);
            // Project 1's category does: one call with the Pal folder under the game folder, the
            // default layout and null.
            ue4ss.Verify(m => m.InstallAsync(Path.Combine(folder.Root, "Pal"), Ue4ssLayout.Default, null), Times.Once);
        }

        [Fact]
        public async Task StardewsGamePrerequisiteIsSmapiAndItsInstallerRunsOnTheGameFolder()
        {
            using var folder = new GameFolder();
            var instances = new Mock<IGameInstanceRepository>();
            instances.Setup(r => r.Get("stardew")).Returns(folder.Instance.Object);
            var log = Path.Combine(folder.Root, "installer.log");
            // Nested under the folder passed to InstallPrerequisites below, at the path the
            // service is expected to run.
            var installer = Path.Combine(folder.Root, "smapi", "SMAPI 4.0.0 installer", "internal", "linux", "SMAPI.Installer");
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            // The script writes its arguments to a .part file and then renames it, so the log
            // appears complete or not at all and the polling below never reads half a line.
            File.WriteAllText(installer, "#!/bin/sh\necho \"$@\" > \"" + log + ".part\" && mv \"" + log + ".part\" \"" + log + "\"\n");
            // chmod +x makes the script runnable, so this test needs a Unix-like host.
            System.Diagnostics.Process.Start("chmod", "+x \"" + installer + "\"").WaitForExit();
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Games.StardewValley.StardewValleyModule>();
            builder.RegisterType<GamePrerequisitesService>().As<IGamePrerequisitesService>();
            // A real process runner and platform resolver, so the script is actually started.
            builder.RegisterType<Dratavo.TechService.Processes.ProcessRunner>().As<Dratavo.TechService.Processes.IProcessRunner>();
            builder.RegisterType<Dratavo.TechService.Platform.PlatformResolver>().As<IPlatformResolver>();
            builder.RegisterInstance(GameFolder.Logger).As<ILogger>();
            builder.RegisterInstance(instances.Object).As<IGameInstanceRepository>();
            using var container = builder.Build();
            var prerequisites = container.Resolve<IGamePrerequisitesService>();

            Assert.Equal(new[] { 898372 }, prerequisites.GetPrerequisites(GameId.StardewValley));
            await prerequisites.InstallPrerequisites("stardew", GameId.StardewValley,
                new Dictionary<GameId, string> { [GameId.StardewValley] = Path.Combine(folder.Root, "smapi") });
            // The test does not assume the script has finished when InstallPrerequisites returns;
            // it polls up to 100 times at 100 ms, about ten seconds in all.
            for (var i = 0; i < 100 && !File.Exists(log); i++) await Task.Delay(100);
            // echo joins its arguments with spaces and ends with a newline: the install flags,
            // then the game folder path.
            Assert.Equal("--install --no-prompt --game-path " + folder.Root + "\n", File.ReadAllText(log));
        }

        [Fact]
        public void StardewNeedsSmapiUntilItsProgramAndInternalFolderAreInTheGameFolder()
        {
            using var folder = new GameFolder();
            var instances = new Mock<IGameInstanceRepository>();
            instances.Setup(r => r.Get("stardew")).Returns(folder.Instance.Object);
            var linux = new Mock<IPlatformResolver>();
            // Only IsLinux is true; the other platform checks return Moq's default of false.
            linux.Setup(p => p.IsLinux()).Returns(true);
            // The detector reads the real file system under the game folder.
            var detector = new Dratavo.Games.StardewValley.Prerequisites.PrerequisiteDetector(GameFolder.Logger,
                new Dratavo.TechService.IO.FileSystemService(), instances.Object, linux.Object);

            // An empty game folder lacks the prerequisite, and the program file alone is not
            // enough; only once the internal folder also exists is nothing reported.
            Assert.Single(detector.GetMissingPrerequisites("stardew"));
            folder.File("StardewModdingAPI");
            Assert.Single(detector.GetMissingPrerequisites("stardew"));
            Directory.CreateDirectory(Path.Combine(folder.Root, "smapi-internal"));
            Assert.Empty(detector.GetMissingPrerequisites("stardew"));
        }
    }
}
