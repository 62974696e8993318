/*
 * Lists why the audio device set changed. It separates the initial load from a user's selection,
 * and from settings changes, removals and additions made by the operating system. Values run from
 * 0 to 4 in declaration order.
 */
using System.ServiceModel.Description;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.AudioDevices
{
    // ==================================================

    public enum AudioDevicesChangedReason
    {
        Initialized,
        DeviceSelectionChangedByUser,
        DeviceSettingsChangedByOperatingSystem,
        DeviceRemovedByOperatingSystem,
        DeviceAddedByOperatingSystem 
    }

    // ==================================================
}
