/*
 * Tests the Ue4ss management service and install hooks on a temporary game folder. Management
 * resolves the service from the Ue4ssModule registrations, using the real file system service and
 * a mocked download service. Both tests read the mods.txt file the service writes to see which
 * mods are listed.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Moq;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class Ue4ssTests
    {
        private static IUE4SSManagementService Management()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Ue4ssModule>();
            builder.RegisterInstance(GameFolder.Logger).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            builder.RegisterInstance(new Mock<IFileDownloadService>().Object).As<IFileDownloadService>();
            return builder.Build().Resolve<IUE4SSManagementService>();
        }

        [Fact]
        public async Task Ue4ssCountsAsInstalledWithItsFilesAndModsListAndEnablesAModOnce()
        {
            using var folder = new GameFolder();
            var win64 = Path.Combine(folder.Root, "Binaries", "Win64");
            foreach (var file in new[] { "UE4SS.dll", "dwmapi.dll", "UE4SS-settings.ini" }) folder.File(Path.Combine("Binaries", "Win64", file));
            var management = Management();

            // The loader files alone do not count as installed; the check turns true once
            // EnableMod has created the mods list under Mods.
            Assert.False(management.IsInstalled(win64));
            var mods = Path.Combine(win64, "Mods");
            await management.EnableMod(mods, "MyMod");
            // Enabling the same mod twice must leave a single "MyMod : 1" line.
            await management.EnableMod(mods, "MyMod");

            Assert.True(management.IsInstalled(win64));
            Assert.Equal(new[] { "MyMod : 1" }, File.ReadAllLines(Path.Combine(mods, "mods.txt")));
            await management.EnableMod(mods, "My");
            // My is not taken as a match for MyMod: it gets its own line, which comes before
            // MyMod's.
            Assert.Equal(new[] { "My : 1", "MyMod : 1" }, File.ReadAllLines(Path.Combine(mods, "mods.txt")));
        }

        [Fact]
        public async Task InstallHooksListOnlyTheModsTxtCategoriesOfTheGame()
        {
            using var folder = new GameFolder();
            var mods = Path.Combine(folder.Root, "Mods");
            Directory.CreateDirectory(Path.Combine(mods, "LuaMod"));
            // Game id 99 with category lists {1, 2} and {1}; the installs below show that category
            // 1 goes into mods.txt and category 2 does not.
            var options = new Ue4ssGameOptions((GameId)99, "Game", Ue4ssLayout.Win64, new[] { 1, 2 }, new[] { 1 });
            var hooks = new Ue4ssInstallOperationHooks(GameFolder.Logger, Management(), options);
            var modules = new[] { new ModFileModule("LuaMod", 1, false), new ModFileModule("Missing", 2, false) };

            await hooks.OnInstalled(new InstallOperationContext { GameCategoryId = 2, InstallPath = mods, Modules = modules });
            // A category 2 install writes no mods.txt at all.
            Assert.False(File.Exists(Path.Combine(mods, "mods.txt")));
            await hooks.OnInstalled(new InstallOperationContext { GameCategoryId = 1, InstallPath = mods, Modules = modules });
            // Only LuaMod is listed, because the module named Missing has no folder under Mods.
            Assert.Equal(new[] { "LuaMod : 1" }, File.ReadAllLines(Path.Combine(mods, "mods.txt")));

            var installed = new Mock<IModInstance>();
            installed.SetupGet(m => m.CategoryClassID).Returns(1);
            installed.SetupGet(m => m.ModFolderDir).Returns(new DirectoryInfo(mods));
            installed.SetupGet(m => m.InstalledFile).Returns(ProjectFile.CreateLocalModFile("x.zip", 1, modules.ToList(), 1));
            await hooks.OnUninstalled(installed.Object);
            // Uninstalling the mod file that holds both modules removes their entries, leaving
            // mods.txt blank apart from whitespace.
            Assert.Empty(File.ReadAllText(Path.Combine(mods, "mods.txt")).Trim());
            Assert.Equal((GameId)99, hooks.GameId);
        }
    }
}
