/*
 * Checks two game adapters against a temporary folder. The GameInstanceGameAdapterTheSims4 test
 * resolves section directories from a mocked locale and documents path. It then runs
 * ModFilesScanner over files placed there, and scans a second time to see that cached results are
 * reused. The GameId.StardewValley test runs the install hooks after an update and checks which
 * mod folders get a config file copied back from the backup folder.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Sims4;
using Dratavo.TechService.IO;
using Moq;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class Sims4AndStardewTests
    {
        [Fact]
        public void Sims4ModsAndTrayGoToTheLocalizedDocumentsFolderAndAreScannedByTheirExtensions()
        {
            using var folder = new GameFolder();
            var locale = new Mock<ISims4LocaleDetector>();
            // With the locale de_DE, both sections are expected under the localized folder in the
            // path built below, so the detected locale picks the folder's name.
            locale.Setup(l => l.Detect()).Returns("de_DE");
            var environment = new Mock<IEnvironmentService>();
            environment.Setup(e => e.GetUserDocumentsFolderPath()).Returns(folder.Root);
            var adapter = new GameInstanceGameAdapterTheSims4(locale.Object, environment.Object);
            var mods = new CategorySection { Id = 176, GameId = 78062, Path = "Mods" };
            // The Tray section's path has a leading Documents part, yet its directory is asserted
            // as Tray directly beside Mods.
            var tray = new CategorySection { Id = 269, GameId = 78062, Path = @"Documents\Tray" };

            var sections = adapter.Clone(folder.Instance.Object, GameFolder.DefaultAdapter(mods, tray)).CalculateGameSections();

            var root = Path.Combine(folder.Root, "Electronic Arts", "Die Sims 4");
            Assert.Equal(Path.Combine(root, "Mods"), sections[0].Directory.FullName);
            Assert.Equal(Path.Combine(root, "Tray"), sections[1].Directory.FullName);

            folder.File(@"Electronic Arts\Die Sims 4\Mods\hair.package");
            folder.File(@"Electronic Arts\Die Sims 4\Mods\sub\script.ts4script");
            folder.File(@"Electronic Arts\Die Sims 4\Mods\notes.txt");
            folder.File(@"Electronic Arts\Die Sims 4\Tray\0x00000001!0x0000000000000001.trayitem");
            folder.File(@"Electronic Arts\Die Sims 4\Tray\0x00000002!0x0000000000000001.hhi");
            var scanner = new ModFilesScanner(GameFolder.Logger, new FileSystemService(), GameFolder.Settings());
            Assert.True(scanner.SupportsCategoryClass(mods));
            // A section whose GameId is a different game is refused.
            Assert.False(scanner.SupportsCategoryClass(new CategorySection { GameId = 669 }));
            foreach (var section in sections) scanner.ScanForModFiles(folder.Instance.Object, section);

            // Only the .trayitem, .package and .ts4script files are expected, while notes.txt and
            // the .hhi file are left out; the script inside the sub folder is still found, so the
            // scan descends into subfolders.
            Assert.Equal(new[] { "0x00000001!0x0000000000000001.trayitem", "hair.package", "script.ts4script" }, folder.ScannedNames);

            // A second scan keeps the cached results of files that are still there.
            var cached = folder.Scans.Values.ToArray();
            foreach (var section in sections) scanner.ScanForModFiles(folder.Instance.Object, section);
            // Each earlier result is looked up again by its folder name and must be the very same
            // object, not an equal copy.
            Assert.All(cached, r => Assert.Same(r, folder.Scans[r.Foldername]));
        }

        [Fact]
        public async Task AStardewModUpdateKeepsTheModsConfigFile()
        {
            using var folder = new GameFolder();
            folder.File(@"backup\MyMod\config.json", "{ \"volume\": 3 }");
            folder.File(@"Mods\MyMod\manifest.json", "{}");
            // Other has a backup folder without config.json and no folder under Mods, so nothing
            // may be created for it.
            Directory.CreateDirectory(Path.Combine(folder.Root, "backup", "Other"));
            var hooks = new Dratavo.Games.StardewValley.Install.ProjectInstallOperationHooks(GameFolder.Logger, new FileSystemService());

            await hooks.OnInstalled(new InstallOperationContext
            {
                GameId = GameId.StardewValley,
                InstallPath = Path.Combine(folder.Root, "Mods"),
                BackupPath = Path.Combine(folder.Root, "backup"),
                Modules = new[] { new ModFileModule("MyMod", 1, false), new ModFileModule("Other", 2, false) }
            });

            // MyMod's config.json must reappear under Mods with the backed-up text unchanged.
            Assert.Equal("{ \"volume\": 3 }", File.ReadAllText(Path.Combine(folder.Root, "Mods", "MyMod", "config.json")));
            Assert.False(File.Exists(Path.Combine(folder.Root, "Mods", "Other", "config.json")));
        }
    }
}
