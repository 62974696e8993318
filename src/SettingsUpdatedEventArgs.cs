/*
 * Event data that holds an ElectronSettings instance in OldSettings.
 */
using System;

public class SettingsUpdatedEventArgs: EventArgs
{
    public ElectronSettings OldSettings { get; set; }
}
