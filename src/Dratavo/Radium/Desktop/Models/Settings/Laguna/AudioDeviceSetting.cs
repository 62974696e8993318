using Dratavo.Logging;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    /// <summary>
    /// Device settings for an AudioDevice.
    /// </summary>
    public class AudioDeviceSetting
    {
    }
}
