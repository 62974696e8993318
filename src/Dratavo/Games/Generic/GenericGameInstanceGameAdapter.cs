using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;
using Dratavo.Radium;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters;

namespace Dratavo.Games.Generic {
    /// <summary>
    /// Applies a generic game's options to a game instance.
    /// <para>
    /// Every section installs under the instance's install path: into the
    /// folder that <see cref="GenericGameOptions.DedicatedModdingFolders"/>
    /// names for the section's category class id, or else into the
    /// section's own path.
    /// </para>
    /// </summary>
    internal sealed class GenericGameInstanceGameAdapter
        : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter {
        private readonly GenericGameOptions _options;

        public int GameId => (int)_options.GameId;

        public override bool IsUsingModdingFolder => true;

        public GenericGameInstanceGameAdapter(GenericGameOptions options)
            : this(options, null, null) { }

        private GenericGameInstanceGameAdapter(GenericGameOptions options, IGameInstance gameInstance,
                                               IGameInstanceGameAdapter defaultAdapter)
            : base(gameInstance, defaultAdapter) {
            _options = options ?? throw new System.ArgumentNullException(nameof(options));
        }

        public IClonableGameInstanceGameAdapter CreatePrototype() {
            return new GenericGameInstanceGameAdapter(_options);
        }

        public IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter) {
            return new GenericGameInstanceGameAdapter(_options, gameInstance, defaultAdapter);
        }

        public override List<CategorySection> CalculateGameSections() {
            // The sections come from the default adapter, and every one of them is then rewritten
            // in place.
            var sections = _defaultAdapter.CalculateGameSections();
            OverrideCategorySectionPaths(sections);
            return sections;
        }

        private void OverrideCategorySectionPaths(List<CategorySection> sections) {
            // Assumes the instance is an IDomainGameInstance; any other instance throws an
            // InvalidCastException.
            var rootPath = ((IDomainGameInstance)_gameInstance).InstallPath;

            foreach (var section in sections) {
                var modsFolder = GetDedicatedTypeModdingFolder(section, rootPath);
                // Every section, not just those with a dedicated folder, is marked as a dedicated
                // modding folder.
                section.PackageType = GameSectionPackageMapPackageType.DedicatedModdingFolder;
                section.Path = modsFolder;
                section.SetDirectory(modsFolder);
            }
        }

        // A category class id with a dedicated folder lands in
        // "<install path>/<folder>". Anything else keeps the section's own
        // folder: "<install path>/<section path>".
        private string GetDedicatedTypeModdingFolder(CategorySection section, string rootPath) {
            if (_options.DedicatedModdingFolders
                .TryGetValue(section.GameCategoryId, out var dedicatedFolder)) {
                // Example: install path "C:\Games\X" with folder "Mods\Paks" gives
                // "C:\Games\X\Mods\Paks".
                return System.IO.Path.Combine(rootPath, dedicatedFolder);
            }

            // Path.Combine returns section.Path alone when it is rooted, which drops the install
            // path.
            return System.IO.Path.Combine(rootPath, section.Path);
        }
    }
}
