/*
 * Holds the current ElectronSettings behind a static instance that SetInstance assigns, and serves
 * individual values through GetSetting with a fallback default.
 */
using System;
using Dratavo.Common;
using Dratavo.Logging;

public class ElectronSettingsManager : IElectronSettingsManager
{
    private static ElectronSettingsManager _instance;
    private ElectronSettings _settings;

    public static ElectronSettingsManager Instance => _instance;

    public static void SetInstance(ElectronSettingsManager electronSettingsManager)
    {
        _instance = electronSettingsManager;
    }

    public ElectronSettings Settings => _settings;

    public void UpdateSettings(ElectronSettings newSettings)
    {
        // A null AddonSettings is carried over from the current settings, so current settings must
        // already exist in that case.
        newSettings.AddonSettings = newSettings.AddonSettings ?? _settings.AddonSettings;

        var settingsUpdatedEventArgs = new SettingsUpdatedEventArgs();
        settingsUpdatedEventArgs.OldSettings = newSettings;
        _settings = newSettings;
    }

    /// <summary>
    /// Returns defaultValue when no settings are loaded or when the getter throws, for example on a
    /// null nested section. The silent flag suppresses only the warning.
    /// </summary>
    public T GetSetting<T>(Func<ElectronSettings, T> getter, T defaultValue = default, bool silent = false)
    {
        try
        {
            if (_settings == null)
            {
                Logger.Info("Failed to get Electron setting: settings storage was null.", typeof(T).FullName);
                return defaultValue;
            }

            return getter(_settings);
        }
        catch (Exception e)
        {
            if (!silent)
            {
                Logger.Warn(e, "Failed to get Electron setting.");
            }
        }

        return defaultValue;
    }
}
