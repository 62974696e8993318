using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Games.Core;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Games.Generic {
    /// <summary>
    /// One content type of the manifest. Strict on purpose: a required
    /// entry that is missing fails the parse.
    /// </summary>
    internal class GameConfigContentType {
        [JsonProperty("categoryClassId", Required = Required.Always)]
        public int CategoryClassId { get; private set; }
        [JsonProperty("scanned", Required = Required.Always)]
        public bool Scanned { get; private set; }
        [JsonProperty("unzip", Required = Required.Always)]
        public bool Unzip { get; private set; }
        [JsonProperty("keepTargetPath", Required = Required.Always)]
        public bool KeepTargetPath { get; private set; }
        // Nullable so it can be left unset and inherit the game's content
        // folder name. Set it to give a category its own install folder,
        // which replaces that content folder name for it.
        [JsonProperty("installPath")]
        public string InstallPath { get; private set; }
        // Required when the game declares a ue4ss block, and ignored
        // otherwise. Nullable only so those games can be told apart.
        [JsonProperty("needsUe4ss")]
        public bool? NeedsUe4ss { get; private set; }
        [JsonProperty("modsTxtEntry")]
        public bool? ModsTxtEntry { get; private set; }
    }

    /// <summary>
    /// The ue4ss block of the manifest. Strict on purpose, like the content
    /// types.
    /// </summary>
    internal class GameConfigUe4ss {
        [JsonProperty("rootPath", Required = Required.Always)]
        public string RootPath { get; private set; }
        [JsonProperty("layout", Required = Required.Always)]
        public string Layout { get; private set; }
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; private set; }
        [JsonProperty("fallbackUrl")]
        public string FallbackUrl { get; private set; }
        [JsonProperty("settingsOverrides")]
        public Dictionary<string, Dictionary<string, string>> SettingsOverrides { get; private set; }
    }

    /// <summary>
    /// A game's manifest.
    /// <para>
    /// The ue4ss block is optional: a game without a modloader leaves it
    /// out.
    /// </para>
    /// </summary>
    internal class GameConfig {
        // The only manifest version this build understands.
        internal const int kSupportedVersion = 1;

        [JsonProperty("manifestVersion", Required = Required.Always)]
        public int ManifestVersion { get; private set; }
        [JsonProperty("gameId", Required = Required.Always)]
        public int GameId { get; private set; }
        // The default install folder for game content, which a category's
        // installPath overrides for that category.
        [JsonProperty("contentFolderName", Required = Required.Always)]
        public string ContentFolderName { get; private set; }
        [JsonProperty("scanPathSuffixes", Required = Required.Always)]
        public List<string> ScanPathSuffixes { get; private set; }
        [JsonProperty("contentTypes", Required = Required.Always)]
        public List<GameConfigContentType> ContentTypes { get; private set; }
        [JsonProperty("ue4ss")]
        public GameConfigUe4ss Ue4ss { get; private set; }
        // The section ids whose content is scanned.
        [JsonProperty("scannedSectionIds")]
        public List<int> ScannedSectionIds { get; private set; }

        /// <summary>
        /// A JObject is converted directly; any other value is cast to string and parsed, so a
        /// value that is neither throws an InvalidCastException.
        /// </summary>
        internal static GameConfig FromJson(object json) {
            return json is JObject token ? token.ToObject<GameConfig>()
                                         : JsonConvert.DeserializeObject<GameConfig>((string)json);
        }

        /// <summary>
        /// Parses a manifest and checks it: unknown versions, ids that
        /// disagree with the expected game, options that cannot work.
        /// </summary>
        internal static GenericGameOptions TryToOptions(object json, int expectedGameId, ILogger logger) {
            var config = FromJson(json);
            // A null config is possible when the JSON text is the literal null.
            if (config == null) return null;

            // The version is checked before the game id, so an unknown version is reported even
            // when the id also disagrees.
            if (config.ManifestVersion != kSupportedVersion) {
                logger.Warn($"{(GameId)expectedGameId}: manifest version {config.ManifestVersion} is " +
                            $"not supported (expected {kSupportedVersion}).");
                return null;
            }
            // Stops a manifest stored under one game from configuring a different game.
            if (config.GameId != expectedGameId) {
                logger.Warn($"{(GameId)expectedGameId}: manifest declares game {config.GameId}.");
                return null;
            }

            return config.ToOptions();
        }

        internal GenericGameOptions ToOptions() {
            // Required.Always rejects a missing contentTypes entry, but an explicit null still
            // gets through, so it is treated as empty.
            var contentTypes = ContentTypes ?? new List<GameConfigContentType>();

            return new GenericGameOptions(
                (GameId)GameId,
                ContentFolderName,
                ScanPathSuffixes,
                unzipCategoryClassIds: Select(contentTypes, t => t.Unzip),
                keepTargetPathCategoryClassIds: Select(contentTypes, t => t.KeepTargetPath),
                scannedCategoryClassIds: Select(contentTypes, t => t.Scanned),
                scannedSectionIds: ScannedSectionIds,
                dedicatedModdingFolders: contentTypes
                    .Where(t => t.InstallPath != null)
                    .ToDictionary(t => t.CategoryClassId, t => t.InstallPath),
                ue4ss: ToUe4ssOptions(contentTypes));
        }

        private Ue4ssGameOptions ToUe4ssOptions(List<GameConfigContentType> contentTypes) {
            if (Ue4ss == null) return null;

            // Needs both flags on every content type, because the .Value reads below would throw
            // otherwise.
            var missingFlags = contentTypes.FirstOrDefault(t => !t.NeedsUe4ss.HasValue || !t.ModsTxtEntry.HasValue);
            if (missingFlags != null) {
                throw new ArgumentException(
                    $"Content type {missingFlags.CategoryClassId} must declare needsUe4ss and modsTxtEntry " +
                    $"because the game declares ue4ss.");
            }

            return new Ue4ssGameOptions(
                (GameId)GameId,
                Ue4ss.RootPath,
                ParseLayout(Ue4ss.Layout),
                needsUe4ssCategoryClassIds: Select(contentTypes, t => t.NeedsUe4ss.Value),
                modsTxtEntryCategoryClassIds: Select(contentTypes, t => t.ModsTxtEntry.Value),
                downloadUrl: Ue4ss.DownloadUrl,
                fallbackUrl: Ue4ss.FallbackUrl,
                settingsOverrides: ToSettingsOverrides(Ue4ss.SettingsOverrides));
        }

        private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> ToSettingsOverrides(
            Dictionary<string, Dictionary<string, string>> settingsOverrides) {
            if (settingsOverrides == null) return null;

            // Only the outer dictionary is copied; each section's inner dictionary is passed on as
            // it is.
            return settingsOverrides.ToDictionary(
                section => section.Key,
                section => (IReadOnlyDictionary<string, string>)section.Value);
        }

        private static Ue4ssLayout ParseLayout(string layout) {
            // Matching is exact and case-sensitive, so "Default" is rejected.
            switch (layout) {
                case "default":          return Ue4ssLayout.Default;
                case "ue4ssFolder":      return Ue4ssLayout.Ue4ssFolder;
                case "ue4ssFolderInZip": return Ue4ssLayout.Ue4ssFolderInZip;
                default: throw new ArgumentException($"'{layout}' is not a known UE4SS layout.");
            }
        }

        private static int[] Select(IEnumerable<GameConfigContentType> contentTypes,
                                    Func<GameConfigContentType, bool> predicate) {
            // Order follows the manifest, and duplicate ids pass through unchanged.
            return contentTypes.Where(predicate).Select(t => t.CategoryClassId).ToArray();
        }
    }
}
