/*
 * Writes the user's default modpack options into a Minecraft instance's options.txt.
 * CreateOptionsFile checks the game version and the settings toggle, builds a key-to-value map
 * from the stored options, reads any existing file into a map, and rewrites the file with old keys
 * kept and new values added. Version strings are compared part by part, both for the 1.12 cutoff
 * and for the 1.13 cutoff that selects the key binding format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Dratavo.Games.Minecraft.Mapping.KeyBinding;
using Dratavo.Logging;
using Dratavo.Domain.Settings.Minecraft;

namespace Dratavo.Games.Minecraft;

public class ModpackOptionsService : IModpackOptionsService
{
    private IKeyBindingMapper _keyBindingMapper;

    public ModpackOptionsService(IKeyBindingMapper keyBindingMapper)
    {
        _keyBindingMapper = keyBindingMapper;
    }

    /// <summary>
    /// Writes options.txt only for game versions 1.12 or later and only when the modpack default
    /// settings toggle is on and default options are stored; otherwise the file is left untouched.
    /// </summary>
    public void CreateOptionsFile (MinecraftGameInstance instance)
    {
        // Returning on these checks means no file is created or changed.
        if (!IsVersionCompatible(instance.GameVersion))
            return;
        if (!ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.EnableModpackDefaultSettings).GetValueOrDefault())
            return;
        var minecraftModpackOptions = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MinecraftModpackDefaultOptions);
        if (minecraftModpackOptions == null)
            return;

        var optionsPath = Path.Combine(instance.InstallPath, "options.txt");
        SaveOptionsTxtToFile(minecraftModpackOptions, optionsPath, instance.GameVersion);
    }

    private bool IsVersionCompatible (string version)
    {
        var specificVersion = "1.12";
        return IsCurrentVersionGreaterOrEqualThanGivenVersion(version, specificVersion);
    }

    private bool IsKeyBindingStringFormat (string version)
    {
        var specificVersion = "1.13";
        return IsCurrentVersionGreaterOrEqualThanGivenVersion(version, specificVersion);
    }

    /// <summary>
    /// Compares dot-separated parts as integers, treating a missing part as 0. For example,
    /// "1.12.2" against "1.12" gives 1=1, 12=12, then 2&gt;0, so true; "1.9" against "1.12" gives
    /// 9&lt;12, so false. Equal versions return true. A part that is not an integer makes int.Parse
    /// throw.
    /// </summary>
    private bool IsCurrentVersionGreaterOrEqualThanGivenVersion (string currentVersion, string givenVersion)
    {
        var currentVersionParts = currentVersion.Split('.');
        var givenVersionParts = givenVersion.Split('.');

        for (var i = 0; i < Math.Max(currentVersionParts.Length, givenVersionParts.Length); i++)
        {
            var currentPart = i < currentVersionParts.Length ? int.Parse(currentVersionParts[i]) : 0;
            var givenPart = i < givenVersionParts.Length ? int.Parse(givenVersionParts[i]) : 0;

            if (currentPart > givenPart)
                return true;
            else if (currentPart < givenPart)
                return false;
        }

        return true;
    }

    private void SaveOptionsTxtToFile (MinecraftModpackOptions settings, string filePath, string version)
    {
        // Booleans are lowercased ("True" becomes "true"), and fractional values use the invariant
        // culture so the decimal separator is always a dot. Mouse sensitivity is divided by 200
        // (100 gives 0.5), and gamma and volumes by 100 (50 gives 0.5). The "version" entry is
        // always written with the same fixed value.
        var newOptions = new Dictionary<string, string>
        {
            { "version", "1519" },
            { "autoJump", settings.AutoJump.ToString().ToLower() },
            { "fullscreen", settings.Fullscreen.ToString().ToLower() },
            { "bobView", settings.BobView.ToString().ToLower() },
            { "invertYMouse", settings.InvertMouse.ToString().ToLower() },
            { "mouseSensitivity", FormattableString.Invariant($"{settings.MouseSensitivity / 200.0}") },
            { "gamma", FormattableString.Invariant($"{settings.Gamma / 100.0}") },
            { "renderDistance", $"{settings.RenderDistance}" },
            { "fov", GetFOVValueFormatted (settings.FOV) },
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
            { "key_key.sneak", GetKeyBindingValueFormatted(settings.SneakKeyBind, version)},
            { "key_key.sprint", GetKeyBindingValueFormatted(settings.SprintKeyBind, version) },
        };

        // Merging with the existing file keeps options this service does not set.
        var existingOptions = ReadOptionsFromFile(filePath);
        UpdateOptionsFile(filePath, existingOptions, newOptions);
        Logger.Info("Options saved to " + filePath);
    }

    private Dictionary<string, string> ReadOptionsFromFile (string filePath)
    {
        var existingOptions = new Dictionary<string, string>();

        if (!File.Exists(filePath))
            return existingOptions;

        // Lines are split at the first colon. A line with no colon gets an empty key and the whole
        // line as its value, and a repeated key keeps its last value.
        var lines = File.ReadAllLines(filePath);
        foreach (var line in lines)
        {
            var trimmedLine = line.Trim();
            if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith("#"))
                continue;

            var separatorIndex = trimmedLine.IndexOf(":");
            var key = "";
            var value = "";
            if (separatorIndex > 0)
                key = trimmedLine.Substring(0, separatorIndex).Trim();
            if (separatorIndex < trimmedLine.Length - 1)
                value = trimmedLine.Substring(separatorIndex + 1).Trim();
            existingOptions[key] = value;
        }
        return existingOptions;
    }

    private void UpdateOptionsFile (string filePath, Dictionary<string, string> existingOptions, Dictionary<string, string> newOptions)
    {
        // Existing lines are written first in dictionary order. Then each new key's old line is
        // removed and the new line is appended, so overridden keys move to the end of the file.
        var updatedOptions = new List<string>();

        foreach (var kvp in existingOptions)
        {
            updatedOptions.Add(kvp.Key + ":" + kvp.Value);
        }

        foreach (var kvp in newOptions)
        {
            if (existingOptions.ContainsKey(kvp.Key))
            {
                // The match includes the colon, so a key that is only a prefix of another key,
                // such as "key_key.sneak" and "key_key.sneakX", is not removed by mistake.
                updatedOptions.RemoveAll(line => line.StartsWith(kvp.Key + ":"));
            }
            updatedOptions.Add(kvp.Key + ":" + kvp.Value);
        }
        File.WriteAllLines(filePath, updatedOptions);
    }

    private string GetKeyBindingValueFormatted (string sprintKeyBind, string version)
    {
        // Versions 1.13 and later get the mapper's string key format.
        var isStringEnumFormat = IsKeyBindingStringFormat(version);
        return _keyBindingMapper.ToOptionKey(sprintKeyBind, isStringEnumFormat);
    }

    private string GetFOVValueFormatted (int fovValue)
    {
        // Settings FOV are 30min - 100max - 110extra
        // Minecraft FOV Scale -1 - 0 - 40 + 1 (multiplies by 0.025)
        int minSettingsFOVValue = 30;
        int maxSettingsFOVValue = 110;
        double minMinecraftFOVScale = -1.0;
        double multiplier = 0.025;

        // The setting is clamped to 30–110 and then mapped linearly from -1 in steps of 0.025. For
        // example, 70 gives -1 + 0.025×40 = 0.0, 110 gives 1.0, and 75 gives 0.125.
        int clampedFovValue = Math.Max(minSettingsFOVValue, Math.Min(fovValue, maxSettingsFOVValue));
        double adjustedValue = Math.Round(multiplier * (clampedFovValue - minSettingsFOVValue), 3);
        double formattedFovValue = Math.Round(minMinecraftFOVScale + adjustedValue, 3);
        // Whole numbers are formatted as "0.0" so the value keeps a decimal point. The default
        // formatting would write "0" or "1".
        if (formattedFovValue % 1 == 0)
            return formattedFovValue.ToString("0.0", CultureInfo.InvariantCulture);
        else
            // We cannot use the roundtrip format because the format created a value with double digits for the decimal point
            return formattedFovValue.ToString(CultureInfo.InvariantCulture);
    }
}
