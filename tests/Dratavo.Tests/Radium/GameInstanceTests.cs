/*
 * Each test builds AddonGameInstance objects over folders under a per-test temporary root. The
 * constructor puts three things into the static BadServiceLocator: a mocked game repository that
 * knows ids 669 and 1, an adapter factory resolved from an Autofac container with the Wow and Core
 * modules, and a fresh instance repository. Dispose restores the earlier locator and deletes the
 * root. The tests cover the model's conversion flag, the add-on path built from install folder and
 * section path, and the flavor and name a WoW adapter reads from a .flavor.info file. They also
 * cover a mods-folder sync that extracts each installed mod's zip, restores edited files, swaps
 * versions and removes files of uninstalled mods.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Plugin.Mappers.Extensions;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Core;
using Dratavo.Radium.Games;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Domain.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Tests.Games;
using Moq;
using Xunit;

namespace Dratavo.Tests.Radium
{
    /// <summary>
    /// Add-on game instances over install folders the tests create, with their game from the game
    /// repository and their game adapter from the adapter factory, as the agent joins them.
    /// </summary>
    public class GameInstanceTests : IDisposable
    {
        /// <summary>
        /// The root is only named here; Folder creates it when a test first asks for a subfolder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "instances-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the locator from
        /// before the constructor replaces it.
        /// </summary>
        private readonly BadServiceLocator _previous = BadServiceLocator.Instance;

        /// <summary>
        /// Both task managers are null.
        /// </summary>
        private class TaskManagers : IInstallTaskManagerProvider
        {
            public InstallTaskManager AddonInstallTaskManager => null;
            public InstallTaskManager MinecraftInstallTaskManager => null;
        }

        /// <summary>
        /// The single section gets an id ten times the game id, so game 669 gets section 6690, with
        /// the given path under the install folder.
        /// </summary>
        private static Game GameWithSection(int id, string sectionPath)
        {
            var game = new Game();
            typeof(Game).GetProperty(nameof(Game.Id)).SetValue(game, id);
            typeof(Game).GetProperty(nameof(Game.CategorySections)).SetValue(game, new[] { new CategorySection { Id = id * 10, GameId = id, Name = "Mods", Path = sectionPath } });
            return game;
        }

        public GameInstanceTests()
        {
            var games = new Mock<IGameRepository>();
            var stardew = GameWithSection(669, "Mods");
            var wow = GameWithSection(1, "Interface/AddOns");
            // Moq hands back the out value held at setup time, so each TryGet returns the game
            // built for that id.
            games.Setup(g => g.TryGet(669, out stardew)).Returns(true);
            games.Setup(g => g.TryGet(1, out wow)).Returns(true);

            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Games.Wow.WowModule>();
            builder.RegisterModule<Dratavo.Games.Core.CoreModule>();
            builder.RegisterInstance(GameFolder.Logger).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            builder.RegisterInstance(GameFolder.Settings()).As<ISettingsRepository>();
            builder.RegisterInstance(new Mock<IPlatformResolver>().Object).As<IPlatformResolver>();
            builder.RegisterType<GameInstanceGameAdapterFactory>();
            // The container is not disposed; only the factory it resolves is kept.
            var adapters = builder.Build().Resolve<GameInstanceGameAdapterFactory>();

            var instances = new GameInstanceRepository(GameFolder.Logger, new Lazy<IGameInstanceScanService>(() => null), GameFolder.Settings());
            // The locator receives the game repository, the instance repository, the task managers
            // and the adapter factory in their constructor slots, with null in the others.
            BadServiceLocator.SetInstance(new BadServiceLocator(null, null, games.Object, instances, null, null, new TaskManagers(), null, adapters, null, null));
        }

        /// <summary>
        /// Creates the folder under the root, along with any missing parents, and returns its full
        /// path.
        /// </summary>
        private string Folder(string relativePath)
        {
            var path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(path);
            return path;
        }

        public void Dispose()
        {
            BadServiceLocator.SetInstance(_previous);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ANewInstanceMapsToItsModelWithNoFlavorConversion()
        {
            var model = new AddonGameInstance(669, "Stardew Valley", Folder("Stardew Valley")).ToGameInstanceModel();

            // A freshly built instance has not gone through a flavor conversion.
            Assert.False(model.migrationInfo.isFlavorConverted);
        }

        [Fact]
        public void TwoInstallsOfOneGameKeepTheirOwnModFolders()
        {
            var first = new AddonGameInstance(669, "Stardew Valley", Folder("one"));
            var second = new AddonGameInstance(669, "Stardew Valley", Folder("two"));

            // GetAddonInstallPath(null) joins each instance's own install folder with the section
            // path "Mods".
            Assert.Equal(Path.Combine(_root, "one", "Mods"), first.GetAddonInstallPath(null).FullName);
            Assert.Equal(Path.Combine(_root, "two", "Mods"), second.GetAddonInstallPath(null).FullName);
        }

        [Fact]
        public void TheGameAdapterSetsAWowInstallsFlavorAndNameWhenItIsCreatedAndLoaded()
        {
            var retail = Folder(Path.Combine("World of Warcraft", "_retail_"));
            // The file is written before the instance is built, because the checks right after
            // construction already see its values.
            File.WriteAllText(Path.Combine(retail, ".flavor.info"), "Flavor!STRING:0\nwow\n");

            var instance = new AddonGameInstance(1, "World of Warcraft", retail);
            // The name and version type id come from the folder through the adapter, not from the
            // "World of Warcraft" name passed in.
            Assert.Equal("Retail", instance.Name);
            Assert.Equal(517, instance.GameVersionTypeId);

            // A record read from disk with another flavor takes the folder's, and the conversion is recorded.
            instance.Name = "Classic";
            instance.GameVersionTypeId = 67408;
            instance.InitAfterLoadFromDisk();
            Assert.Equal(("Retail", 517), (instance.Name, instance.GameVersionTypeId));
            // The flavor held before reloading, "Classic", is kept as the old flavor.
            Assert.Equal((true, "Classic"), (instance.ConversionData.IsFlavorConverted, instance.ConversionData.OldFlavor));
        }

        [Fact]
        public void EachFileOfAZippedModIsSyncedIntoTheModsFolderRestoredUpdatedAndRemovedWithIt()
        {
            // The ZipUtils instance is not kept.
            new Dratavo.Compression.Zip.ZipUtils(new Dratavo.Tests.Services.RecordingSentry());
            var cache = Folder("cache");
            // The mods folder is not created here; the first sync has to create it for GetFiles to
            // succeed.
            var mods = Path.Combine(_root, "mods");
            var instance = new Mock<Dratavo.Radium.IGameInstance>();
            // Writes a zip named after the fixture file into the cache, holding a.pak and b.pak
            // with the same content; ASCII gives one byte per character, so content.Length is the
            // byte count.
            AddonInstance Mod(int fileId, string content)
            {
                var file = Dratavo.Tests.Domain.DomainFixtures.File(fileId, DateTime.UtcNow);
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(Path.Combine(cache, file.FileName))))
                {
                    foreach (var name in new[] { "a.pak", "b.pak" })
                    {
                        zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name));
                        zip.Write(System.Text.Encoding.ASCII.GetBytes(content), 0, content.Length);
                    }
                }
                return new AddonInstance(file, instance.Object, null, null, Guid.Empty, cache, "mod", "author", true);
            }
            var installed = new[] { Mod(1, "v1") };
            // The lambda reads installed on each call, so later reassignments change what the sync
            // sees.
            instance.Setup(i => i.InstalledMods).Returns(() => installed);
            var repository = new Mock<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            // "game" is the instance id that Sync passes to SyncGameMods.
            repository.Setup(r => r.Get("game")).Returns(instance.Object);
            var builder = new ContainerBuilder();
            builder.RegisterModule<Dratavo.Radium.Mods.ModsModule>();
            builder.RegisterInstance(repository.Object).As<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            builder.RegisterInstance(GameFolder.Logger).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            using var container = builder.Build();
            // Runs one sync, then lists every .pak file as "name=content" in sorted order.
            string[] Sync()
            {
                container.Resolve<Dratavo.Domain.Projects.IGameModSyncService>().SyncGameMods("game", mods, true);
                return Directory.GetFiles(mods, "*.pak").Select(f => Path.GetFileName(f) + "=" + File.ReadAllText(f)).OrderBy(f => f).ToArray();
            }

            Assert.Equal(new[] { "a.pak=v1", "b.pak=v1" }, Sync());
            // A local edit to one extracted file, which the next sync must undo.
            File.WriteAllText(Path.Combine(mods, "b.pak"), "changed");
            Assert.Equal(new[] { "a.pak=v1", "b.pak=v1" }, Sync());
            // A further sync with nothing changed leaves the same files.
            Assert.Equal(new[] { "a.pak=v1", "b.pak=v1" }, Sync());
            // Replacing the installed mod with file 2, whose archive holds "v2", must overwrite
            // both files.
            installed = new[] { Mod(2, "v2") };
            Assert.Equal(new[] { "a.pak=v2", "b.pak=v2" }, Sync());
            // With no installed mods, the sync removes the files it placed.
            installed = new AddonInstance[0];
            Assert.Empty(Sync());
        }
    }
}
