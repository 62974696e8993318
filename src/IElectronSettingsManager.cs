/*
 * Declares reading and replacing ElectronSettings, and reading one value through a getter
 * delegate.
 */
using System;

public interface IElectronSettingsManager
{
    void UpdateSettings(ElectronSettings newSettings);
    T GetSetting<T>(Func<ElectronSettings, T> getter, T defaultValue = default(T), bool silent = false);
    ElectronSettings Settings { get; }
}
