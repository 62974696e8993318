/*
 * Writes the game instance's installed mods into the user's XComModOptions.ini before launch. The
 * constructor resolves the config folder under the user's Documents folder. Configure calls
 * UpdateActiveMods, which loads the INI through the injected loader. It then maps each mod folder
 * to the name of its .XComMod file, stores the list under ActiveMods in the Engine.XComModOptions
 * section, and saves.
 */
using Dratavo.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Radium.Games.Adapters.ChimeraSquad.Config
{
    internal interface IChimeraSquadConfigService
    {
        void Configure(IGameInstance gameInstance);
    }

    internal class ChimeraSquadConfigService : IChimeraSquadConfigService
    {
        /// <summary>
        /// The INI section name and key that hold the active mod list.
        /// </summary>
        private const string kModOptions = "Engine.XComModOptions";
        private const string kActiveModsKey = "ActiveMods";
        private readonly string _modOptionsFile = "XComModOptions.ini";
        private const string kMyGamesChimeraSquadConfigFolder = "my games/XCOM Chimera Squad/XComGame/Config";

        private readonly string _userConfigDir;
        private readonly ILogger _logger;
        private IConfigFileLoader _configFileLoader;
        
        public ChimeraSquadConfigService(
            ILogger logger,
            IConfigFileLoader configFileLoader)
        {
            _logger = logger;
            _configFileLoader = configFileLoader;

            // If resolving the Documents path throws, the error is logged and _userConfigDir stays
            // null.
            try
            {
                _userConfigDir = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.MyDocuments), kMyGamesChimeraSquadConfigFolder));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed builder chimera squad user configuration path");
            }
        }

        public void Configure(IGameInstance gameInstance)
        {
            UpdateActiveMods(gameInstance);
        }

        private void UpdateActiveMods(IGameInstance gameInstance)
        {
            // Builds the list from scratch each time, so the saved ActiveMods always mirrors the
            // current InstalledMods, in the same order.
            var configFile = _configFileLoader.Load(Path.Combine(_userConfigDir, _modOptionsFile));
            var modFolders = new List<string>();
            foreach (var mod in gameInstance.InstalledMods)
            {
                // GetModName can return null, and that value is added to the list unchanged.
                var modFolder = GetModName(mod.ModFolderDir.FullName);
                modFolders.Add(modFolder);
            }

            configFile.Set(
                kModOptions,
                kActiveModsKey,
                modFolders);
            configFile.Save();
        }

        public string GetModName(string modDir)
        {
            string filePath;
            try
            {
                // Only the folder's top level is searched. SingleOrDefault yields null when there
                // is no match and throws InvalidOperationException when there are several.
                filePath = Directory.GetFiles(modDir, "*.XComMod", SearchOption.TopDirectoryOnly)
                                   .SingleOrDefault();
            }
            catch (InvalidOperationException)
            {
                _logger.Warn("Multiple XComMod files in folder " + modDir);
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                _logger.Warn("Unauthorized access to directory " + modDir);
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }

            // For example, "MyMod.XComMod" gives "MyMod". When no file matched, filePath is null
            // and the result is null.
            return Path.GetFileNameWithoutExtension(filePath);
        }
    }
}
