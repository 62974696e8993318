/*
 * Reads the Minecraft launcher's settings file to find its product library and derives at most one
 * candidate Minecraft Dungeons folder from it. Any failure yields an empty sequence rather than an
 * exception: a settings file that fails to parse, a missing productLibraryDir entry, or an empty
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Common.IO;
using Dratavo.Logging;

namespace Dratavo.Radium.Games.Adapters.MinecraftDungeons
{
    internal class MinecraftDungeonsLauncherGamePathFinder : IMinecraftDungeonsLauncherGamePathFinder
    {
        private readonly string _launcherSettingsFullFilePath;
        private readonly ILogger _logger;
        private readonly IJsonFileParser _jsonFileParser;

        public MinecraftDungeonsLauncherGamePathFinder(ILogger logger,
            IJsonFileParser jsonFileParser)
        {
            _logger = logger;
            _jsonFileParser = jsonFileParser;
            // The settings path under the roaming application data folder is fixed once, at
            // construction.
            _launcherSettingsFullFilePath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".minecraft", "launcher_settings.json");
        }

        public IEnumerable<string> Find()
        {
            if (!_jsonFileParser.TryParse(_launcherSettingsFullFilePath, out var launcherSettings))
            {
                // A failed parse is logged only at Debug, while the later failures log at Info.
                _logger.Debug($"Unable to parse Minecraft Launcher Settings {_launcherSettingsFullFilePath}. " + "Minecraft Dungeons is not detected.");
                return Enumerable.Empty<string>();
            }

            if (!launcherSettings.TryGetValue("productLibraryDir", out var productLibraryDir))
            {
                _logger.Info("The productLibraryDir token is not found in the Minecraft launcher_settings.json file. " + "Minecraft Dungeons is not detected.");
                return Enumerable.Empty<string>();
            }

            if (string.IsNullOrEmpty(productLibraryDir.ToString()))
            {
                _logger.Info("Unable to find Minecraft Dungeons launcher product install path." + "Minecraft Dungeons is not detected.");
                return Enumerable.Empty<string>();
            }

            // folder 'dungeons' appears twice
            return new[] { Path.Combine(productLibraryDir.ToString(), @"dungeons\dungeons") };
        }
    }
}
