/*
 * Adjusts the game sections of a Palworld game instance. It takes the sections from the default
 * adapter, then rewrites each section's path and directory to a folder under the install path and
 * marks it PatchPakMods. The public parameterless constructor makes a prototype with no instance,
 * and Clone builds a working adapter bound to one game instance and the default adapter, both of
 * which CalculateGameSections needs.
 */
using Dratavo.Domain.Games;
using Dratavo.Games.Palworld.Specifications;
using Dratavo.Radium;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Games.Palworld
{
    internal class GameInstanceGameAdapterPalworld : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
    {
        public int GameId => (int)Domain.Games.GameId.Palworld;

        public override bool IsUsingModdingFolder => true;

        public IClonableGameInstanceGameAdapter CreatePrototype()
        {
            return new GameInstanceGameAdapterPalworld();
        }

        public IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
        {
            return new GameInstanceGameAdapterPalworld(gameInstance, defaultAdapter);
        }

        /// <summary>
        /// Leaves the game instance and default adapter null, so CalculateGameSections only works
        /// on adapters made through Clone.
        /// </summary>
        public GameInstanceGameAdapterPalworld() : base(null, null)
        {
        }

        private GameInstanceGameAdapterPalworld(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter) : base(gameInstance, defaultAdapter)
        {
        }

        public override List<CategorySection> CalculateGameSections()
        {
            List<CategorySection> categorySections = _defaultAdapter.CalculateGameSections();

            OverrideCategorySectionPaths(categorySections);

            return categorySections;
        }

        private void OverrideCategorySectionPaths(List<CategorySection> sections)
        {
            var rootDirectory = _gameInstance.InstallPath;

            foreach (var categorySection in sections)
            {
                var path = GetDedicatedTypeModdingFolder(categorySection, rootDirectory);

                // Every section gets the same package type, whatever its category.
                categorySection.PackageType = GameSectionPackageMapPackageType.PatchPakMods;

                categorySection.Path = path;
                categorySection.SetDirectory(path);
            }
        }

        /// <summary>
        /// LuaCodeMods sections go to the fixed scripts folder, so root C:\Games\Palworld gives
        /// C:\Games\Palworld\Pal\Binaries\Win64\Mods. Any other section keeps its own Path joined
        /// to the root, and a Path that is already rooted comes back unchanged from Path.Combine.
        /// </summary>
        private string GetDedicatedTypeModdingFolder(CategorySection section, string rootPath)
        {
            if (section.GameCategoryId == (int)CategoryClasses.LuaCodeMods)
            {
                return Path.Combine(rootPath, Constants.kPalworldScriptsFolderRelativePath);
            }

            return Path.Combine(rootPath, section.Path);
        }
    }
}
