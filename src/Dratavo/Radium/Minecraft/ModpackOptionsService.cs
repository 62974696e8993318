/*
 * Writes a modpack's default game options into the instance's options.txt. CreateOptionsFile
 * passes three gates: a game version of at least 1.12, the EnableModpackDefaultSettings setting,
 * and stored default options. SaveOptionsTxtToFile then converts the stored app values into
 * options.txt format, merges them over whatever the file already holds and rewrites it. Version
 * checks compare dotted numbers part by part, and the game version also selects the key-binding
 * format the injected mapper produces.
 */
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium.Minecraft.Mapping.KeyBinding;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Radium.Minecraft
{
    public class ModpackOptionsService : IModpackOptionsService
    {
        private IKeyBindingMapper _keyBindingMapper;

        public ModpackOptionsService(IKeyBindingMapper keyBindingMapper)
        {
            this._keyBindingMapper = keyBindingMapper;
        }

        public void CreateOptionsFile(MinecraftGameInstance instance)
        {
            if (!this.IsVersionCompatible(instance.GameVersion))
            {
                return;
            }

            var enableModpackDefaultSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.EnableModpackDefaultSettings);
            // A null setting counts as disabled; only an explicit true continues.
            var isEnabled = enableModpackDefaultSettings == true;
            if (isEnabled != true)
            {
                return;
            }

            var settings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MinecraftModpackDefaultOptions, null);
            if (settings == null)
            {
                return;
            }

            // An existing options.txt in the install folder is merged with the new values, not
            // replaced.
            var filePath = Path.Combine(instance.InstallPath, "options.txt");

            this.SaveOptionsTxtToFile(settings, filePath, instance.GameVersion);
        }

        private bool IsVersionCompatible(string version)
        {
            var requiredVersion = "1.12";
            return this.IsCurrentVersionGreaterOrEqualThanGivenVersion(version, requiredVersion);
        }

        private bool IsKeyBindingStringFormat(string version)
        {
            var requiredVersion = "1.13";
            return this.IsCurrentVersionGreaterOrEqualThanGivenVersion(version, requiredVersion);
        }

        /// <summary>
        /// Compares dotted numeric versions part by part, padding the shorter one with zeros. For
        /// example, 1.12.2 against 1.12 ties on 1 and 12, then 2 &gt; 0 gives true; 1.7.10 against
        /// 1.12 stops at 7 &lt; 12 and gives false; 1.12 against 1.12.0 ties throughout and gives
        /// true. A non-numeric part makes int.Parse throw, and nothing here catches it.
        /// </summary>
        private bool IsCurrentVersionGreaterOrEqualThanGivenVersion(string currentVersion, string givenVersion)
        {
            var currentVersionSplit = currentVersion.Split('.');
            var givenVersionSplit = givenVersion.Split('.');

            for (int i = 0; i < Math.Max(currentVersionSplit.Length, givenVersionSplit.Length); i++)
            {
                int currentVersionNumber = (i < currentVersionSplit.Length) ? int.Parse(currentVersionSplit[i]) : 0;
                int givenVersionNumber = (i < givenVersionSplit.Length) ? int.Parse(givenVersionSplit[i]) : 0;

                if (currentVersionNumber > givenVersionNumber)
                {
                    return true;
                }
                else if (currentVersionNumber < givenVersionNumber)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Values are rescaled from the app's ranges. Mouse sensitivity is divided by 200, so 100
        /// becomes 0.5, and gamma and each volume by 100, so 75 becomes 0.75; invariant culture
        /// keeps the decimal separator a dot. Booleans are lowercased to true or false, and key
        /// bindings go through the mapper in the version-dependent format.
        /// </summary>
        private void SaveOptionsTxtToFile(MinecraftModpackOptions settings, string filePath, string version)
        {
            // Put here the options you want to save
            var optionValues = new Dictionary<string, string>
            {
                { "version", "1519" },
                { "autoJump", settings.AutoJump.ToString().ToLower() },
                { "fullscreen", settings.Fullscreen.ToString().ToLower() },
                { "bobView", settings.BobView.ToString().ToLower() },
                { "mouseSensitivity", FormattableString.Invariant($"{settings.MouseSensitivity / 200.0}") },
                { "gamma", FormattableString.Invariant($"{settings.Gamma / 100.0}") },
                { "renderDistance", $"{settings.RenderDistance}" },
                { "fov",  this.GetFOVValueFormatted(settings.FOV) },
                { "guiScale", $"{settings.GuiScale}" },
                { "soundCategory_master", FormattableString.Invariant($"{settings.MasterVolume / 100.0}") },
                { "soundCategory_music", FormattableString.Invariant($"{settings.MusicVolume / 100.0}") },
                { "soundCategory_record", FormattableString.Invariant($"{settings.JukeboxVolume / 100.0}") },
                { "soundCategory_weather", FormattableString.Invariant($"{settings.WeatherVolume / 100.0}") },
                { "soundCategory_block", FormattableString.Invariant($"{settings.BlockVolume / 100.0}") },
                { "soundCategory_hostile", FormattableString.Invariant($"{settings.HostileVolume / 100.0}") },
                { "soundCategory_neutral", FormattableString.Invariant($"{settings.NeutralVolume / 100.0}") },
                { "soundCategory_player", FormattableString.Invariant($"{settings.PlayerVolume / 100.0}") },
                { "soundCategory_ambient", FormattableString.Invariant($"{settings.AmbientVolume / 100.0}") },
                { "soundCategory_voice", FormattableString.Invariant($"{settings.VoiceVolume / 100.0}") },
                { "key_key.sneak", this.GetKeyBindingValueFormatted(settings.SneakKeyBind, version) },
                { "key_key.sprint", this.GetKeyBindingValueFormatted(settings.SprintKeyBind, version) },
            };

            // Read existing options from file
            var existingOptions = this.ReadOptionsFromFile(filePath);

            // Add new options if they're not in the existing options or modify existing options
            this.UpdateOptionsFile(filePath, existingOptions, optionValues);

            Logger.Info("Options saved to " + filePath);
        }

        /// <summary>
        /// Parses options.txt into a key/value map and returns an empty map when the file is
        /// absent. Each line splits at its first colon, so key_x:a:b yields key key_x and value
        /// a:b. A line with no colon gets an empty key and the whole line as its value, and a later
        /// line with the same key overwrites an earlier one.
        /// </summary>
        private Dictionary<string, string> ReadOptionsFromFile(string filePath)
        {
            var options = new Dictionary<string, string>();

            if (!File.Exists(filePath))
            {
                return options;
            }

            var lines = File.ReadAllLines(filePath);
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                // Ignorar líneas vacías o que comiencen con '#'
                if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith("#"))
                {
                    continue;
                }

                var separatorIndex = trimmedLine.IndexOf(":");
                var key = "";
                var value = "";

                if (separatorIndex > 0)
                {
                    key = trimmedLine.Substring(0, separatorIndex).Trim();
                }

                if (separatorIndex < trimmedLine.Length - 1)
                {
                    value = trimmedLine.Substring(separatorIndex + 1).Trim();
                }

                options[key] = value;
            }

            return options;
        }

        /// <summary>
        /// Rebuilds the file from the parsed map, so comment and blank lines skipped during reading
        /// are not written back. Existing entries keep dictionary order. Each new option drops its
        /// old line, matched by the key followed by a colon, and is appended, so overridden keys
        /// move to the end of the file. Keys the app does not set are kept unchanged.
        /// </summary>
        private void UpdateOptionsFile(string filePath, Dictionary<string, string> existingOptions, Dictionary<string, string> newOptions)
        {
            var lines = new List<string>();

            // Add existing options to the lines list
            foreach (var existingOption in existingOptions)
            {
                lines.Add($"{existingOption.Key}:{existingOption.Value}");
            }

            // Update or add new options
            foreach (var kvp in newOptions)
            {
                if (existingOptions.ContainsKey(kvp.Key))
                {
                    // If the key already exists in the existing options, remove the line with the existing value
                    lines.RemoveAll(line => line.StartsWith($"{kvp.Key}:"));
                }

                lines.Add($"{kvp.Key}:{kvp.Value}");
            }

            // Write the updated lines to the file
            File.WriteAllLines(filePath, lines);
        }

        /// <summary>
        /// Used for both the sneak and sprint bindings; a game version of 1.13 or newer passes
        /// true, which selects the mapper's newer key format.
        /// </summary>
        private string GetKeyBindingValueFormatted(string sprintKeyBind, string version)
        {
            var isNewKeyBindingVersion = this.IsKeyBindingStringFormat(version);
            return this._keyBindingMapper.ToOptionKey(sprintKeyBind, isNewKeyBindingVersion);
        }

        /// <summary>
        /// Maps an app FOV of 30 to 110 linearly onto -1.0 to 1.0, clamping input outside that
        /// range first. The factor is 2 / 80 = 0.025, so 70 becomes 0.025 * 40 - 1 = 0.0, 89
        /// becomes 0.475, and 10 clamps to 30 and gives -1.0.
        /// </summary>
        private string GetFOVValueFormatted(int fovValue)
        {
            int valueApp_min = 30;
            int valueApp_max = 110;
            double valueOptions_min = -1.0;
            double valueOptions_max = 1.0;

            int valueApp_clamped = Math.Max(valueApp_min, Math.Min(fovValue, valueApp_max));

            double conversionFactor = (valueOptions_max - valueOptions_min) / (valueApp_max - valueApp_min);

            double convertedValue = Math.Round(conversionFactor * (valueApp_clamped - valueApp_min), 3);
            double optionsValue = Math.Round(valueOptions_min + convertedValue, 3);

            // Whole numbers are forced to one decimal place, because plain ToString would print 0
            // rather than 0.0; other values print as rounded, such as 0.475.
            if (optionsValue % 1 == 0)
            {
                return optionsValue.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return optionsValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
