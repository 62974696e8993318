using System.Runtime.InteropServices;

namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// Contains the system's last available input event time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO
    {
        /// <summary>
        /// Size of this struct in bytes; set it before calling the native API.
        /// </summary>
        public uint cbSize;
        /// <summary>
        /// Tick count of the last input event.
        /// </summary>
        public uint dwTime;
    }
}
