/*
 * Tests the per-game pieces: mod file scanners, game-instance adapters, WoW flavor detection, the
 * client environment table and the game version extractor. Each part is either built directly or
 * resolved from an Autofac container holding one game module plus mocked platform services. Most
 * tests write files into a `GameFolder`, clone an adapter over its mock instance to get the game's
 * sections, then run the scanner and compare the file names it recorded.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Games.Wow;
using Dratavo.Games.Wow.Versions;
using Dratavo.Logging;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Moq;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class GameModulesTests
    {
        /// <summary>
        /// Registers the module together with the services game modules resolve. These are loose
        /// mocks, apart from the real file system service and the `GameFolder` settings and logger.
        /// `platform` lets a test supply a resolver that reports Linux; otherwise a plain mock is
        /// used.
        /// </summary>
        private static IContainer Container(Module module, IPlatformResolver platform = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(module);
            builder.RegisterInstance(GameFolder.Logger).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            builder.RegisterInstance(GameFolder.Settings()).As<ISettingsRepository>();
            builder.RegisterInstance(platform ?? new Mock<IPlatformResolver>().Object).As<IPlatformResolver>();
            builder.RegisterInstance(new Mock<Dratavo.Common.Win.Reg.IRegistryService>().Object).As<Dratavo.Common.Win.Reg.IRegistryService>();
            builder.RegisterInstance(new Mock<IEnvironmentService>().Object).As<IEnvironmentService>();
            return builder.Build();
        }

        [Fact]
        public void Subnautica2ScansPaksOfItsModCategoriesAndPutsUe4ssModsInTheUe4ssFolder()
        {
            using var folder = new GameFolder();
            var scanner = new Dratavo.Games.Subnautica2.ProjectFilesScanner(GameFolder.Logger, new Dratavo.TechService.IO.FileSystemService(), GameFolder.Settings());
            var adapter = new Dratavo.Games.Subnautica2.GameInstanceGameAdapterSubnautica2();
            // The relative path is built with `Path.Combine`, so it uses the platform separator.
            // The second section is a different category class of the same game.
            var mods = folder.Section(99704, 10795, Path.Combine("Subnautica2", "Content", "Paks", "~mods"));
            var ue4ss = folder.Section(99704, 10797, "Scripts");
            // Only the .pak file is expected in the results below; the .txt file next to it shows
            // that other extensions are skipped.
            folder.File(@"Subnautica2\Content\Paks\~mods\a.pak");
            folder.File(@"Subnautica2\Content\Paks\~mods\a.txt");

            Assert.Equal(99704, adapter.GameId);
            // Cloning binds the adapter to the instance and takes its starting sections from the
            // default adapter. The second section does not keep its own "Scripts" path: the
            // adapter places it at a fixed folder under the install root.
            var sections = adapter.Clone(folder.Instance.Object, GameFolder.DefaultAdapter(mods, ue4ss)).CalculateGameSections();
            Assert.Equal(Path.Combine(folder.Root, @"Subnautica2\Binaries\Win64\ue4ss\Mods"), sections[1].Path);
            Assert.True(scanner.SupportsCategoryClass(mods));
            Assert.False(scanner.SupportsCategoryClass(ue4ss));
            // Same category class but a different game id, so the scanner's support depends on
            // both ids.
            Assert.False(scanner.SupportsCategoryClass(folder.Section(85196, 10795, "x")));

            // Only the mod section is scanned. `ScannedNames` then holds one name, because .txt
            // files are not recorded.
            scanner.ScanForModFiles(folder.Instance.Object, sections[0]);
            Assert.Equal(new[] { "a.pak" }, folder.ScannedNames);

            // The game's specifications service is created directly, not through a container.
            IConcreteGameSpecificationsService specs = new Dratavo.Games.Subnautica2.Specifications.GameSpecificationsService();
            Assert.False(specs.GameSpecifications.ShouldFingerprintEmptyFiles);
            Assert.Equal("Subnautica2", specs.GameSpecifications.DefaultContentFolderName);
        }

        [Fact]
        public void PalworldScansPaksOfItsPatchSectionAndPutsLuaModsBesideTheGameExecutable()
        {
            using var folder = new GameFolder();
            var scanner = new Dratavo.Games.Palworld.ProjectFilesScanner(GameFolder.Logger, new Dratavo.TechService.IO.FileSystemService(), GameFolder.Settings());
            var adapter = new Dratavo.Games.Palworld.GameInstanceGameAdapterPalworld();
            // Built directly with forward-slash paths and no `Directory`, unlike the sections made
            // by `GameFolder.Section`.
            var paks = new CategorySection { Id = 564, GameId = 85196, GameCategoryId = 6830, Path = "Pal/Content/Paks/~mods" };
            var lua = new CategorySection { Id = 565, GameId = 85196, GameCategoryId = 6839, Path = "Mods" };
            folder.File(@"Pal\Content\Paks\~mods\a.pak");
            // A .sig file beside the .pak is expected to be left out of the scan results.
            folder.File(@"Pal\Content\Paks\~mods\a.sig");

            var sections = adapter.Clone(folder.Instance.Object, GameFolder.DefaultAdapter(paks, lua)).CalculateGameSections();

            Assert.Equal(Path.Combine(folder.Root, @"Pal\Binaries\Win64\Mods"), sections[1].Path);
            Assert.True(scanner.SupportsCategoryClass(paks));
            Assert.False(scanner.SupportsCategoryClass(lua));
            scanner.ScanForModFiles(folder.Instance.Object, sections[0]);
            Assert.Equal(new[] { "a.pak" }, folder.ScannedNames);
        }

        [Fact]
        public void SolarpunkScansOnlyPaksInTildeModsOfItsModsCategory()
        {
            using var folder = new GameFolder();
            var container = Container(new Dratavo.Games.Solarpunk.SolarpunkModule());
            var scanner = container.Resolve<IGameModFilesScanner>();
            // Both the scanner and the adapter come from the registrations of the module itself.
            var adapter = container.Resolve<IClonableGameInstanceGameAdapter>();
            folder.File(@"Solarpunk\Content\Paks\~mods\b.pak");
            folder.File(@"Solarpunk\Content\Paks\c.pak");
            var mods = new CategorySection { Id = 1, GameId = 101611, GameCategoryId = 10986, Path = @"Solarpunk\Content\Paks\~mods" };
            // Both sections share one category class. The first lies inside the second, and c.pak
            // sits directly in the outer Paks folder.
            var paks = new CategorySection { Id = 2, GameId = 101611, GameCategoryId = 10986, Path = @"Solarpunk\Content\Paks" };

            var sections = adapter.Clone(folder.Instance.Object, GameFolder.DefaultAdapter(mods, paks)).CalculateGameSections();
            Assert.All(sections, s => Assert.Equal(GameSectionPackageMapPackageType.Directory, s.PackageType));
            Assert.True(scanner.SupportsCategoryClass(mods));
            Assert.False(scanner.SupportsCategoryClass(new CategorySection { GameId = 101611, GameCategoryId = 1 }));

            // Scanning every section still yields only b.pak: the file directly in Paks is skipped
            // and the nested file appears once.
            foreach (var section in sections) scanner.ScanForModFiles(folder.Instance.Object, section);
            Assert.Equal(new[] { "b.pak" }, folder.ScannedNames);
        }

        [Fact]
        public void OnLinuxEveryHytaleSectionRootsAtTheInstanceFolder()
        {
            using var folder = new GameFolder();
            var linux = new Mock<IPlatformResolver>();
            // Making the platform report Linux is what switches the adapter to root each section
            // under the install path.
            linux.Setup(p => p.IsLinux()).Returns(true);
            var adapter = Container(new Dratavo.Games.Hytale.HytaleModule(), linux.Object).Resolve<IClonableGameInstanceGameAdapter>();
            var sections = new[] { folder.Section(70216, 1, "UserData/Mods"), folder.Section(70216, 2, "Worlds") };

            var result = adapter.Clone(folder.Instance.Object, GameFolder.DefaultAdapter(sections)).CalculateGameSections();

            Assert.Equal(70216, adapter.GameId);
            // Each section's directory is the instance root joined with the section's own relative
            // path, in the order the sections were given.
            Assert.Equal(new[] { Path.Combine(folder.Root, "UserData", "Mods"), Path.Combine(folder.Root, "Worlds") }, result.Select(s => s.Directory.FullName));
        }

        [Fact]
        public void WowFlavorComesFromTheFlavorFileThenTheFolderNameThenTheExecutable()
        {
            var detector = new WoWGameVersionFlavorDetection(new ClientEnvironmentsRepository(GameFolder.Settings(), GameFolder.Logger));
            // Each case gets a fresh folder. The optional subfolder becomes the install path that
            // `IDomainGameInstance` reports, `gameId` is set as the game type, and `arrange` adds
            // files before detection runs. The folder is disposed after the result is returned.
            FlavorType? Flavor(Action<GameFolder> arrange, string subfolder = null, int gameId = 1)
            {
                using var folder = new GameFolder();
                var path = subfolder == null ? folder.Root : Path.Combine(folder.Root, subfolder);
                Directory.CreateDirectory(path);
                folder.Instance.As<IDomainGameInstance>().SetupGet(g => g.InstallPath).Returns(path);
                folder.Instance.SetupGet(g => g.GameTypeID).Returns(gameId);
                arrange(folder);
                return detector.GetGameVersionFlavor(folder.Instance.Object);
            }

            // A flavor info file whose content names the classic era branch decides the flavor on
            // its own.
            Assert.Equal(FlavorType.ClassicEra, Flavor(f => f.File(".flavor.info", "Flavor!STRING:0\nwow_classic_era")));
            // With no file present, a "_classic_" install folder name is enough.
            Assert.Equal(FlavorType.ClassicMistsOfPandaria, Flavor(f => { }, "_classic_"));
            // With neither file nor folder hint, an executable name picks the flavor.
            Assert.Equal(FlavorType.ClassicEra, Flavor(f => f.File("WowClassic.exe")));
            Assert.Equal(FlavorType.Retail, Flavor(f => { }));
            // The install folder is deleted before detection runs. A missing folder still falls
            // back to Retail instead of throwing.
            Assert.Equal(FlavorType.Retail, Flavor(f => Directory.Delete(Path.Combine(f.Root, "gone")), "gone"));
            // Any other game type id gets no flavor at all.
            Assert.Null(Flavor(f => { }, gameId: 2));
        }

        [Fact]
        public void WowEnvironmentOverridesOfTheGameConfigAddToTheBuiltInTable()
        {
            // Mock settings whose game settings for id 1 carry the given JSON as the game config.
            // The repository reads its overrides from there.
            ClientEnvironmentsRepository Repository(string gameConfig)
            {
                var settings = new Mock<ISettingsRepository>();
                settings.Setup(s => s.GetGameSettings(1)).Returns(new GameSettings { GameID = 1, GameConfig = gameConfig });
                return new ClientEnvironmentsRepository(settings.Object, GameFolder.Logger);
            }

            // An empty config leaves the built-in table in place, so a built-in path still
            // resolves.
            Assert.Equal(FlavorType.ClassicEra, Repository("{}").GetByPath("_classic_era_").Flavor.FlavorType);
            // A custom entry with its own branch. As the next assertion shows, the numeric
            // `flavorType` 2 is read as `ClassicEra`.
            var custom = Repository("{\"clientEnvironments\":[{\"name\":\"Custom\",\"branch\":\"wow_custom\",\"flavorType\":2}]}");
            Assert.Equal(FlavorType.ClassicEra, custom.GetByBranch("wow_custom").Flavor.FlavorType);
            // The built-in "_ptr_" path still resolves after the override, so overrides are added
            // to the table rather than replacing it.
            Assert.Equal(FlavorType.Retail, custom.GetByPath("_ptr_").Flavor.FlavorType);
        }

        [Fact]
        public void TheGameVersionIsTheFileVersionOfTheGamesExecutable()
        {
            using var folder = new GameFolder();
            var extractor = Container(new Dratavo.Games.Core.CoreModule()).Resolve<IGameFileVersionExtractor>();
            var game = folder.Instance.Object.Game;
            // Passing `true` to `Activator.CreateInstance` allows a non-public constructor. The
            // properties are then set through reflection.
            var exe = Activator.CreateInstance(typeof(GameFile), true);
            typeof(GameFile).GetProperty(nameof(GameFile.FileName)).SetValue(exe, "Game.exe");
            typeof(GameFile).GetProperty(nameof(GameFile.FileType)).SetValue(exe, GameFileType.Game);
            // `Instance.Object.Game` returns the same `Game` object on every call, so attaching
            // the file list here is what the extractor sees.
            typeof(Game).GetProperty(nameof(Game.GameFiles)).SetValue(game, new[] { (GameFile)exe });

            // The game file is declared but not yet on disk, so the extractor throws
            // `FileNotFoundException`.
            Assert.Throws<FileNotFoundException>(() => extractor.GetGameVersion(folder.Instance.Object));
            var assembly = typeof(Dratavo.Games.Core.CoreModule).Assembly.Location;
            // A real assembly copied in as Game.exe carries a version resource. The expected value
            // is that assembly's own file version.
            File.Copy(assembly, Path.Combine(folder.Root, "Game.exe"));
            Assert.Equal(System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly).FileVersion, extractor.GetGameVersion(folder.Instance.Object));
        }
    }
}
