/*
 * Adapter for game id 69271 that puts every category section of an instance into one folder under
 * a mods location instead of the game install folder. The factory keeps a prototype from
 * CreatePrototype and calls Clone with a real instance and the default adapter.
 * CalculateGameSections then takes the default adapter's copied sections and rewrites their Path
 * and directory.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Radium.Extensions;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters.MinecraftDungeons
{
    internal class GameInstanceGameAdapterMinecraftDungeons : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
    {
        private const string kMinecraftDungeonsAddonsCacheFolderName = "Minecraft Dungeons";
        public int GameId => 69271;

        public override bool IsUsingModdingFolder => true;

        public IClonableGameInstanceGameAdapter CreatePrototype()
        {
            return new GameInstanceGameAdapterMinecraftDungeons(null, null);
        }

        public IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
        {
            return new GameInstanceGameAdapterMinecraftDungeons(gameInstance, defaultAdapter);
        }

        /// <summary>
        /// The container builds the type through this public constructor with no dependencies.
        /// Bound instances come only from the private constructor, through Clone.
        /// </summary>
        public GameInstanceGameAdapterMinecraftDungeons() : base(null, null) { }

        private GameInstanceGameAdapterMinecraftDungeons(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter) :
            base(gameInstance, defaultAdapter)
        { }


        public override List<CategorySection> CalculateGameSections()
        {
            var categorySections = _defaultAdapter.CalculateGameSections();
            OverrideCategorySectionPaths(categorySections);
            return categorySections;
        }

        private void OverrideCategorySectionPaths(List<CategorySection> sections)
        {
            var modInstallPath = GetModInstallPath();
            foreach (var section in sections)
            {
                section.Path = kMinecraftDungeonsAddonsCacheFolderName;
                section.SetDirectory(modInstallPath);
            }
        }

        private string GetModInstallPath()
        {
            // The instance's preferred modding folder wins over the app-wide AppContentPath
            // setting. If both are null, the exception below is thrown even when there are no
            // sections to rewrite.
            var dungeonsModsDir = _gameInstance.PreferenceModdingFolderPath ?? ElectronSettingsManager.Instance.GetSetting(settings => settings.AddonSettings.AppContentPath);
            if (dungeonsModsDir is null)
            {
                throw new InvalidAddonsPathException("Mods install path is invalid. Unable to determine mods path for " + _gameInstance.Name);
            }

            // Environment variables are expanded, so for example %USERPROFILE%\Mods becomes the
            // full profile folder path followed by Mods.
            return Environment.ExpandEnvironmentVariables(dungeonsModsDir);
        }
    }
}
