/*
 * Adjusts the game sections produced by a default adapter so that their paths point into the
 * user's Sims 4 documents folder. The public constructor makes an instance with no game instance
 * or default adapter. CreatePrototype and Clone pass the same locale detector and environment
 * service on to new instances, and Clone also binds the new instance to a game instance and its
 * default adapter. CalculateGameSections gets the sections from that default adapter. It then
 * finds the root from the detected locale and the documents folder and points each section at the
 * Tray or Mods subfolder.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Games.Sims4
{
    class GameInstanceGameAdapterTheSims4 : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
    {
        /// <summary>
        /// Returns a new instance that is not bound to a game instance but keeps this instance's
        /// detector and environment service.
        /// </summary>
        public new IClonableGameInstanceGameAdapter CreatePrototype()
        {
            return new GameInstanceGameAdapterTheSims4(null, null, _sims4LocaleDetector, _environmentService);
        }

        public int GameId
        {
            get { return TS4Constants.kTS4GameID; }
        }

        public new IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
        {
            return new GameInstanceGameAdapterTheSims4(gameInstance, defaultAdapter, _sims4LocaleDetector, _environmentService);
        }

        private readonly ISims4LocaleDetector _sims4LocaleDetector;
        private readonly IEnvironmentService _environmentService;

        /// <summary>
        /// Passes a null game instance and default adapter to the base class; both are supplied
        /// only through Clone.
        /// </summary>
        public GameInstanceGameAdapterTheSims4(ISims4LocaleDetector sims4LocaleDetector, IEnvironmentService environmentService)
            : base(null, null)
        {
            _sims4LocaleDetector = sims4LocaleDetector;
            _environmentService = environmentService;
        }

        private GameInstanceGameAdapterTheSims4(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter, ISims4LocaleDetector sims4LocaleDetector, IEnvironmentService environmentService)
            : base(gameInstance, defaultAdapter)
        {
            _sims4LocaleDetector = sims4LocaleDetector;
            _environmentService = environmentService;
        }

        public override List<CategorySection> CalculateGameSections()
        {
            // The list is changed in place, and the same list is returned.
            List<CategorySection> categorySections = _defaultAdapter.CalculateGameSections();
            OverrideCategorySectionPaths(categorySections);
            return categorySections;
        }

        private void OverrideCategorySectionPaths(List<CategorySection> sections)
        {
            // Resolved once before the loop because every section shares the root; a null or empty
            // root leaves each section's own path unchanged.
            string sims4RootPath = GetSims4LocalPath();
            if (string.IsNullOrEmpty(sims4RootPath))
            {
                Logger.Error("Unable to resolve The Sims 4 Modding folder path. Will use the section path instead");
            }
            else
            {
                Logger.Info($"Sims 4 base modding folder is {sims4RootPath}");
            }

            foreach (CategorySection section in sections)
            {
                string categorySectionPath = section.Path;
                if (!string.IsNullOrEmpty(sims4RootPath))
                {
                    categorySectionPath = GetDedicatedTypeModdingFolder(section.Path, sims4RootPath);
                }

                // Every section is set to Standard whether or not its path was rewritten, and Path
                // and the directory get the same value.
                section.PackageType = GameSectionPackageMapPackageType.Standard;
                section.Path = categorySectionPath;
                section.SetDirectory(categorySectionPath);
            }
        }

        private string GetSims4LocalPath()
        {
            string sims4Locale = _sims4LocaleDetector.Detect();
            Logger.Info($"Using {sims4Locale} as The Sims 4 locale");
            // Used when the detected locale has no entry in the mapping.
            string folderName = TS4Constants.kTS4DefaultFolderNameValue;

            if (TS4Constants.kTS4LocaleMapping.ContainsKey(sims4Locale))
            {
                folderName = TS4Constants.kTS4LocaleMapping[sims4Locale];
            }

            string folderPath = _environmentService.GetUserDocumentsFolderPath();
            // Falls back to the shared documents folder; if neither folder exists, null is
            // returned and the sections keep their own paths.
            if (!Directory.Exists(folderPath))
            {
                Logger.Info($"Unable to resolve the user documents path. Attempting to get the common documents folder path.");
                folderPath = _environmentService.GetSharedDocumentsFolderPath();

                if (!Directory.Exists(folderPath))
                {
                    Logger.Error("Unable to resolve the documents path.");
                    return null;
                }
            }

            // Builds documents/kTS4ElectronicArtsFolder/folderName without checking that this
            // folder exists.
            return Path.Combine(folderPath, TS4Constants.kTS4ElectronicArtsFolder, folderName);
        }

        private string GetDedicatedTypeModdingFolder(string categorySectionPath, string rootPath)
        {
            // A section path that ends with the tray folder name maps to root plus that name; any
            // other path, such as one ending in Mods, maps to root plus the mods folder name.
            if (categorySectionPath.EndsWith(TS4Constants.kTS4TrayFolderName))
            {
                return Path.Combine(rootPath, TS4Constants.kTS4TrayFolderName);
            }
            else
            {
                return Path.Combine(rootPath, TS4Constants.kTS4ModsFolderName);
            }
        }
    }
}
