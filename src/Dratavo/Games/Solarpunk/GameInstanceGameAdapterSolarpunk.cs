/*
 * Adapts a Solarpunk game instance so that every category section from the default adapter points
 * at an absolute directory under the instance's install path. The parameterless constructor builds
 * a prototype, and Clone creates the working adapter bound to a game instance and a default
 * adapter. CalculateGameSections asks the default adapter for its sections and then rewrites each
 * section's path, package type and directory before returning the same list.
 */
using Dratavo.Domain.Games;
using Dratavo.Radium;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters;

namespace Dratavo.Games.Solarpunk
{
    internal class GameInstanceGameAdapterSolarpunk : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
    {
        public int GameId => (int)Dratavo.Domain.Games.GameId.Solarpunk;

        public override bool IsUsingModdingFolder => true;

        public IClonableGameInstanceGameAdapter CreatePrototype() => new GameInstanceGameAdapterSolarpunk();

        public IGameInstanceGameAdapter Clone(Radium.IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
        {
            return new GameInstanceGameAdapterSolarpunk(gameInstance, defaultAdapter);
        }

        /// <summary>
        /// Passes null for both the game instance and the default adapter; adapters that calculate
        /// sections are the ones built by Clone.
        /// </summary>
        public GameInstanceGameAdapterSolarpunk() : base(null, null) {}

        private GameInstanceGameAdapterSolarpunk(Dratavo.Radium.IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
            : base(gameInstance, defaultAdapter) {}
            
        public override System.Collections.Generic.List<CategorySection> CalculateGameSections()
        {
            var sections = _defaultAdapter.CalculateGameSections();
            OverrideCategorySectionPaths(sections);
            return sections;
        }
        
        private void OverrideCategorySectionPaths(System.Collections.Generic.List<CategorySection> sections)
        {
            var installPath = _gameInstance.InstallPath;
            foreach (var section in sections)
            {
                // Joins the install path and the section path, e.g. C:\Games\Solarpunk and
                // Paks\~mods give C:\Games\Solarpunk\Paks\~mods; a section path that is already
                // rooted comes back unchanged.
                var path = System.IO.Path.Combine(installPath, section.Path);
                // Each section is marked as a plain directory, whatever package type the default
                // adapter gave it.
                section.PackageType = GameSectionPackageMapPackageType.Directory;
                section.Path = path;
                section.SetDirectory(path);
            }
        }
    }
}
