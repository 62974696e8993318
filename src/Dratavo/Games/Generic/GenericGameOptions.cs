using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Extensions;
using Dratavo.Games.Modloader.Ue4ss;

namespace Dratavo.Games.Generic {
    /// <summary>
    /// Everything a generic game needs to configure itself.
    /// </summary>
    public sealed class GenericGameOptions {
        public GameId GameId { get; }
        /// <summary>
        /// The default install folder for game content, relative to the
        /// install path. A category can give itself a folder of its own with
        /// <see cref="DedicatedModdingFolders"/>.
        /// </summary>
        public string DefaultContentFolderName { get; }
        /// <summary>
        /// The paths where the game keeps its files, relative to the install
        /// path, with back-slash separators.
        /// </summary>
        public IReadOnlyCollection<string> ScanPathSuffixes { get; }
        /// <summary>
        /// Category class ids whose content is scanned. Together with
        /// <see cref="ScannedSectionIds"/> at least one id is required.
        /// </summary>
        public IReadOnlyCollection<int> ScannedCategoryClassIds { get; }
        /// <summary>
        /// The category section ids whose content is scanned.
        /// </summary>
        public IReadOnlyCollection<int> ScannedSectionIds { get; }
        /// <summary>
        /// Category class ids that land in a folder of their own instead of
        /// inside of the content folder.
        /// <para>
        /// Keys are category class ids, values are paths relative to the
        /// game instance's install path. A section of such a category gets
        /// this folder as its path.
        /// </para>
        /// </summary>
        public IReadOnlyDictionary<int, string> DedicatedModdingFolders { get; }
        /// <summary>
        /// Category class ids that are zip files and need unzipping before
        /// their content can be read. Everything else is already the
        /// project's own files.
        /// </summary>
        public IReadOnlyCollection<int> UnzipCategoryClassIds { get; }
        /// <summary>
        /// Category class ids whose target path is not deleted before their
        /// files are copied.
        /// </summary>
        public IReadOnlyCollection<int> KeepTargetPathCategoryClassIds { get; }
        /// <summary>
        /// UE4SS specifics, when the game is moddable through the UE4SS
        /// loader. Null for games without one.
        /// </summary>
        public Ue4ssGameOptions Ue4ss { get; }
        /// <summary>
        /// Category class ids offered first when a project has several; empty unless the
        /// catalogue names them.
        /// </summary>
        public IReadOnlyCollection<int> PreferredModCategories { get; } = Array.Empty<int>();
        /// <summary>
        /// Section ids that the catalogue keeps out of the machine's assets.
        /// </summary>
        public IReadOnlyCollection<int> ExcludedMachineAssetSections { get; } = Array.Empty<int>();

        /// <summary>
        /// A game of the catalogue: its content folder is named after the game, its pak target
        /// paths are scanned, the supported categories are unzipped into place over what is
        /// there, the local ones are scanned, and the destinations give categories folders of
        /// their own.
        /// </summary>
        public GenericGameOptions(GameId gameId,
                                  string name,
                                  IReadOnlyCollection<string> pakFileAssetTargetPath,
                                  IReadOnlyCollection<int> supportedCategories,
                                  IReadOnlyCollection<int> localModCategories,
                                  IReadOnlyCollection<int> preferredModCategories = null,
                                  IReadOnlyDictionary<int, string> modCategoryDestinations = null,
                                  Ue4ssGameOptions modloaderOptions = null,
                                  IReadOnlyCollection<int> excludedMachineAssetSections = null)
            : this(gameId, name, pakFileAssetTargetPath,
                   unzipCategoryClassIds: supportedCategories ?? throw new ArgumentNullException(nameof(supportedCategories)),
                   keepTargetPathCategoryClassIds: supportedCategories,
                   scannedCategoryClassIds: localModCategories,
                   dedicatedModdingFolders: modCategoryDestinations,
                   ue4ss: modloaderOptions) {
            PreferredModCategories = (preferredModCategories ?? Array.Empty<int>()).ToArray();
            ExcludedMachineAssetSections = (excludedMachineAssetSections ?? Array.Empty<int>()).ToArray();
        }

        public GenericGameOptions(GameId gameId,
                                  string defaultContentFolderName,
                                  IReadOnlyCollection<string> scanPathSuffixes,
                                  IReadOnlyCollection<int> unzipCategoryClassIds,
                                  IReadOnlyCollection<int> keepTargetPathCategoryClassIds,
                                  IReadOnlyCollection<int> scannedCategoryClassIds = null,
                                  IReadOnlyCollection<int> scannedSectionIds = null,
                                  IReadOnlyDictionary<int, string> dedicatedModdingFolders = null,
                                  Ue4ssGameOptions ue4ss = null) {
            // Checks run in order and the first failure throws, so the instance is never created
            // partly valid.
            if (string.IsNullOrWhiteSpace(defaultContentFolderName)) {
                throw new ArgumentException("A default content folder name is required.", nameof(defaultContentFolderName));
            }
            // Example: "Content" passes, while "Game/Content", "C:" and ".." are rejected, which
            // keeps the folder a single name under the install path.
            if (defaultContentFolderName.IndexOfAny(new[] { '/', '\\', ':' }) >= 0
                || defaultContentFolderName == "." || defaultContentFolderName == "..") {
                throw new ArgumentException($"'{defaultContentFolderName}' must be a folder name, not a path.",
                                            nameof(defaultContentFolderName));
            }
            if (scanPathSuffixes == null || !scanPathSuffixes.Any()) {
                throw new ArgumentException("At least one scan path suffix is required.", nameof(scanPathSuffixes));
            }
            // The blank check uses Any, so an empty list is handled by the check before it with
            // its own message.
            if (scanPathSuffixes.Any(string.IsNullOrWhiteSpace)) {
                throw new ArgumentException("Scan path suffixes cannot be blank.", nameof(scanPathSuffixes));
            }
            if (unzipCategoryClassIds == null) throw new ArgumentNullException(nameof(unzipCategoryClassIds));
            if (keepTargetPathCategoryClassIds == null) throw new ArgumentNullException(nameof(keepTargetPathCategoryClassIds));

            // Null scanned lists are taken as empty and stored empty, so the properties are never
            // null.
            var categoryClasses = scannedCategoryClassIds ?? Array.Empty<int>();
            var sections = scannedSectionIds ?? Array.Empty<int>();
            // Rejects a game that could never scan anything.
            if (!categoryClasses.Any() && !sections.Any()) {
                throw new ArgumentException("A game needs at least one scanned category class id or section id, " +
                                            "otherwise its scanner can never run.", nameof(scannedCategoryClassIds));
            }

            var modsFolders = dedicatedModdingFolders ?? new Dictionary<int, string>();
            // Blank paths are rejected before the containment check, so that check only sees
            // non-blank paths.
            if (modsFolders.Values.Any(string.IsNullOrWhiteSpace)) {
                throw new ArgumentException("Dedicated modding folder paths cannot be blank.",
                                            nameof(dedicatedModdingFolders));
            }
            // Rejects paths that are rooted or climb out of the install path, such as "..\Other",
            // and reports the first one found.
            var escapingFolder = modsFolders.Values.FirstOrDefault(p => !p.IsContainedRelativePath());
            if (escapingFolder != null) {
                throw new ArgumentException($"'{escapingFolder}' must be a relative path inside the game install path.",
                                            nameof(dedicatedModdingFolders));
            }

            GameId = gameId;
            DefaultContentFolderName = defaultContentFolderName;
            // Suffixes are stored with back slashes, so "Game/Content" becomes "Game\Content";
            // callers should compare them in this form.
            ScanPathSuffixes = scanPathSuffixes.Select(s => s.ToBackSlashSeparators()).ToArray();
            // Copies are stored, so later changes to the caller's collections do not reach the
            // options.
            UnzipCategoryClassIds = unzipCategoryClassIds.ToArray();
            KeepTargetPathCategoryClassIds = keepTargetPathCategoryClassIds.ToArray();
            ScannedCategoryClassIds = categoryClasses.ToArray();
            ScannedSectionIds = sections.ToArray();
            // Folder paths are stored with back slashes as well, and keys stay unique because they
            // come from a dictionary.
            DedicatedModdingFolders = modsFolders.ToDictionary(kv => kv.Key, kv => kv.Value.ToBackSlashSeparators());
            Ue4ss = ue4ss;
        }
    }
}
