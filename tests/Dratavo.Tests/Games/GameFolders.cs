/*
 * Builds a throwaway game install for scanner and adapter tests: a unique temp folder plus a Moq
 * game instance whose install path points at it. The instance's scan-result members read and write
 * the shared `Scans` dictionary, so whatever a scanner stores can be asserted afterwards. `File`
 * and `Section` create files and category sections under the folder. The static helpers supply the
 * settings, logger and default adapter that scanners and adapter clones need. Disposing the folder
 * deletes the whole tree.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Global;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Moq;

namespace Dratavo.Tests.Games
{
    /// <summary>
    /// A game folder in a temp dir, and a game instance over it that keeps its scan results in a
    /// dictionary, as the scanners use it.
    /// </summary>
    internal sealed class GameFolder : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits with no hyphens, so each `GameFolder` gets
        /// its own directory. The constructor creates it.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "games-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Keyed by each result's `Foldername`. The instance mock's add, get and remove calls all
        /// go through this dictionary.
        /// </summary>
        public ConcurrentDictionary<string, ScanResult> Scans { get; } = new ConcurrentDictionary<string, ScanResult>();
        public Mock<IGameInstance> Instance { get; } = new Mock<IGameInstance>();

        public GameFolder()
        {
            Directory.CreateDirectory(Root);
            var game = new Game();
            typeof(Game).GetProperty(nameof(Game.DateModified)).SetValue(game, DateTime.UtcNow.AddDays(-1));
            Instance.SetupGet(g => g.InstallPath).Returns(Root);
            // The mock also takes on `IDomainGameInstance` with the same install path. Without
            // this, code reading the instance through that interface would get Moq's default null.
            Instance.As<Dratavo.Domain.Games.Instance.IDomainGameInstance>().SetupGet(g => g.InstallPath).Returns(Root);
            Instance.SetupGet(g => g.Name).Returns("test instance");
            Instance.SetupGet(g => g.Game).Returns(game);
            // Returns null when a key has no result, so callers see "not scanned" instead of an
            // exception.
            Instance.Setup(g => g.GetScanResult(It.IsAny<string>())).Returns<string>(k => Scans.TryGetValue(k, out var r) ? r : null);
            // Adding a result whose `Foldername` is already present replaces the earlier one, so a
            // rescan never duplicates an entry.
            Instance.Setup(g => g.AddScanResult(It.IsAny<ScanResult>())).Callback<ScanResult>(r => Scans[r.Foldername] = r);
            Instance.Setup(g => g.RemoveScanResult(It.IsAny<string>())).Callback<string>(k => Scans.TryRemove(k, out _));
            Instance.Setup(g => g.RemoveInvalidScans(It.IsAny<Func<ScanResult, bool>>())).Callback<Func<ScanResult, bool>>(p =>
            {
                // Runs over a snapshot of the entries and removes each one the predicate flags.
                // Stale results left by earlier scans are dropped this way.
                foreach (var kv in Scans.ToArray()) if (p(kv.Value)) Scans.TryRemove(kv.Key, out _);
            });
        }

        /// <summary>
        /// Writes `content` to a file under `Root` and returns its full path, creating any missing
        /// parent folders first. Backslashes in `relativePath` become the platform separator, so
        /// Windows-style test paths work on Linux too.
        /// </summary>
        public string File(string relativePath, string content = "mod content")
        {
            var path = Path.Combine(Root, relativePath.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// `Path` keeps the relative text exactly as given, while `Directory` is rooted at `Root`
        /// with separators converted. `id` defaults to 1.
        /// </summary>
        public CategorySection Section(int gameId, int categoryClassId, string relativePath, int id = 1)
        {
            var section = new CategorySection { Id = id, GameId = gameId, GameCategoryId = categoryClassId, Path = relativePath };
            section.Directory = new DirectoryInfo(Path.Combine(Root, relativePath.Replace('\\', Path.DirectorySeparatorChar)));
            return section;
        }

        /// <summary>
        /// Reduces each key to its last path segment under either separator, sorted by name. For
        /// example, "Game\Content\Paks\~mods\sub\c.pak" becomes "c.pak".
        /// </summary>
        public IEnumerable<string> ScannedNames => Scans.Keys.Select(k => k.Replace('\\', '/').Split('/').Last()).OrderBy(n => n);

        /// <summary>
        /// Each call returns a new mock in which only `AdvancedSettings` is set up.
        /// </summary>
        public static ISettingsRepository Settings()
        {
            var settings = new Mock<ISettingsRepository>();
            settings.SetupGet(s => s.AdvancedSettings).Returns(new AdvancedSettings(2, 0));
            return settings.Object;
        }

        /// <summary>
        /// Every access creates a new loose mock, so logging calls do nothing.
        /// </summary>
        public static ILogger Logger => new Mock<ILogger>().Object;

        /// <summary>The default adapter that a game adapter starts from: it hands out these sections.</summary>
        public static IGameInstanceGameAdapter DefaultAdapter(params CategorySection[] sections)
        {
            var adapter = new Mock<IGameInstanceGameAdapter>();
            // The lambda builds a new list on each call, so a caller changing the returned list
            // doesn't affect later calls. The section objects themselves are shared.
            adapter.Setup(a => a.CalculateGameSections()).Returns(() => sections.ToList());
            return adapter.Object;
        }

        public void Dispose()
        {
            // Deletes the folder recursively. An `IOException`, such as a file still in use, is
            // swallowed so that cleanup cannot fail a test that already passed.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
