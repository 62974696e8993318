/*
 * Tests the data-driven game support: `GenericProjectFilesScanner` and
 * `GenericGameInstanceGameAdapter` are driven by a `GenericGameOptions`, and
 * `GameConfig.TryToOptions` builds those options from a JSON manifest. The scanner tests check
 * which files under a `GameFolder` become scan results. The adapter test checks where sections are
 * placed, and the manifest tests check how content types turn into category id lists and when the
 * manifest is rejected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Games.Generic;
using Dratavo.Radium.Addons.Enumerations;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.TechService.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.Tests.Games
{
    public class GenericGamesTests
    {
        /// <summary>
        /// Arbitrary ids, used only to match and to mismatch the options.
        /// </summary>
        private const int kGameId = 123456;
        private const int kPakMods = 7;

        /// <summary>
        /// Content folder "Content", one scan suffix, and only `kPakMods` scanned, with nothing
        /// unzipped or kept at its target path. `dedicatedFolders` optionally maps a category class
        /// id to its own install folder.
        /// </summary>
        private static GenericGameOptions Options(Dictionary<int, string> dedicatedFolders = null) =>
            new GenericGameOptions((GameId)kGameId, "Content", new[] { @"Paks\~mods" },
                unzipCategoryClassIds: new int[0], keepTargetPathCategoryClassIds: new int[0],
                scannedCategoryClassIds: new[] { kPakMods }, dedicatedModdingFolders: dedicatedFolders);

        [Fact]
        public void TheScannerFingerprintsPakFilesOfAScannedSectionAndDropsStaleResults()
        {
            using var folder = new GameFolder();
            folder.File(@"Game\Content\Paks\~mods\a.pak");
            folder.File(@"Game\Content\Paks\~mods\sub\c.pak");
            folder.File(@"Game\Content\Paks\~mods\readme.txt");
            // Together these cover a direct .pak, one in a subfolder, a non-.pak file and a .PAK
            // with an uppercase extension.
            folder.File(@"Game\Content\Paks\~mods\UPPER.PAK");
            // A result left from an earlier scan whose file does not exist, so the scan should
            // remove it.
            folder.Scans["gone.pak"] = new ScanResult { Foldername = "gone.pak", SectionID = 1, Status = ScanResultStatus.Success };
            var section = folder.Section(kGameId, kPakMods, @"Game\Content\Paks\~mods");
            var scanner = new GenericProjectFilesScanner(GameFolder.Logger, new FileSystemService(), GameFolder.Settings(), Options());

            Assert.True(scanner.SupportsCategoryClass(section));
            scanner.ScanForModFiles(folder.Instance.Object, section);

            // The nested c.pak is found, while readme.txt and UPPER.PAK are not recorded, and
            // gone.pak has been dropped.
            Assert.Equal(new[] { "a.pak", "c.pak" }, folder.ScannedNames);
            // Each stored result has a nonzero fingerprint.
            Assert.All(folder.Scans.Values, r => Assert.NotEqual(0, r.Fingerprint));
        }

        [Fact]
        public void ASectionOutsideTheScanPathsOrOfAnotherCategoryIsNotScanned()
        {
            using var folder = new GameFolder();
            folder.File(@"Game\Content\Movies\intro.pak");
            // The category is a scanned one, but the section path doesn't end in the "Paks\~mods"
            // suffix.
            var section = folder.Section(kGameId, kPakMods, @"Game\Content\Movies");
            var scanner = new GenericProjectFilesScanner(GameFolder.Logger, new FileSystemService(), GameFolder.Settings(), Options());

            scanner.ScanForModFiles(folder.Instance.Object, section);

            Assert.Empty(folder.Scans);
            Assert.False(scanner.SupportsCategoryClass(folder.Section(kGameId, kPakMods + 1, "x")));
            // A different category class or a different game id each makes the scanner decline the
            // section.
            Assert.False(scanner.SupportsCategoryClass(folder.Section(kGameId + 1, kPakMods, "x")));
        }

        [Fact]
        public void SectionsInstallUnderTheInstallPathOrTheirDedicatedFolder()
        {
            using var folder = new GameFolder();
            var lua = folder.Section(kGameId, 9, @"Game\Lua");
            var paks = folder.Section(kGameId, kPakMods, "Paks");
            // Category 9 has a dedicated folder "Scripts", and `kPakMods` has none.
            var prototype = new GenericGameInstanceGameAdapter(Options(new Dictionary<int, string> { { 9, "Scripts" } }));

            var sections = prototype.Clone(folder.Instance.Object, GameFolder.DefaultAdapter(lua, paks)).CalculateGameSections();

            // The section with a dedicated folder is moved there, ignoring its own relative path.
            Assert.Equal(Path.Combine(folder.Root, "Scripts"), sections[0].Directory.FullName);
            // Without a dedicated folder, a section stays at its own path under the install root.
            Assert.Equal(Path.Combine(folder.Root, "Paks"), sections[1].Directory.FullName);
            Assert.All(sections, s => Assert.Equal(GameSectionPackageMapPackageType.DedicatedModdingFolder, s.PackageType));
        }

        [Fact]
        public void AManifestBecomesTheGamesOptionsOnlyForItsGameAndVersion()
        {
            // Json.NET accepts unquoted keys and single quotes here. The two content types set
            // opposite flags, so each id list below should hold exactly one id.
            var manifest = JObject.Parse(@"{ manifestVersion: 1, gameId: 123456, contentFolderName: 'Content',
                scanPathSuffixes: ['Paks/~mods'],
                contentTypes: [ { categoryClassId: 7, scanned: true, unzip: true, keepTargetPath: false },
                                { categoryClassId: 9, scanned: false, unzip: false, keepTargetPath: true, installPath: 'Lua' } ] }");

            var options = GameConfig.TryToOptions(manifest, kGameId, GameFolder.Logger);

            // The forward slash in the manifest's suffix comes out as a backslash.
            Assert.Equal(new[] { @"Paks\~mods" }, options.ScanPathSuffixes);
            Assert.Equal(new[] { 7 }, options.ScannedCategoryClassIds);
            Assert.Equal(new[] { 7 }, options.UnzipCategoryClassIds);
            Assert.Equal(new[] { 9 }, options.KeepTargetPathCategoryClassIds);
            // A content type's `installPath` becomes its entry in the dedicated-folder map.
            Assert.Equal("Lua", options.DedicatedModdingFolders[9]);
            // A manifest without a `ue4ss` block leaves `Ue4ss` unset.
            Assert.Null(options.Ue4ss);
            // A manifest for another game id yields null.
            Assert.Null(GameConfig.TryToOptions(manifest, kGameId + 1, GameFolder.Logger));
            manifest["manifestVersion"] = 2;
            // Raising `manifestVersion` to 2 also yields null.
            Assert.Null(GameConfig.TryToOptions(manifest, kGameId, GameFolder.Logger));
        }

        [Fact]
        public void AManifestWithUe4ssNeedsBothFlagsOnEveryContentType()
        {
            var manifest = JObject.Parse(@"{ manifestVersion: 1, gameId: 123456, contentFolderName: 'Content',
                scanPathSuffixes: ['Paks/~mods'],
                ue4ss: { rootPath: 'Game', layout: 'ue4ssFolder' },
                contentTypes: [ { categoryClassId: 7, scanned: true, unzip: true, keepTargetPath: false, needsUe4ss: true, modsTxtEntry: true },
                                { categoryClassId: 9, scanned: false, unzip: false, keepTargetPath: true, needsUe4ss: false, modsTxtEntry: false } ] }");

            // The `ue4ss` root path and the content types' flags fill the options' `Ue4ss` part.
            var ue4ss = GameConfig.TryToOptions(manifest, kGameId, GameFolder.Logger).Ue4ss;

            Assert.Equal("Game", ue4ss.Ue4ssRoot);
            // Only category 7 sets `needsUe4ss` and `modsTxtEntry`, so each list holds just 7.
            Assert.Equal(new[] { 7 }, ue4ss.NeedsUe4ssCategoryClassIds);
            Assert.Equal(new[] { 7 }, ue4ss.ModsTxtEntryCategoryClassIds);
            ((JObject)manifest["contentTypes"][1]).Remove("modsTxtEntry");
            // Once `modsTxtEntry` is missing from one content type while a `ue4ss` block is
            // present, the manifest throws `ArgumentException` rather than returning null.
            Assert.Throws<System.ArgumentException>(() => GameConfig.TryToOptions(manifest, kGameId, GameFolder.Logger));
        }
    }
}
