using System;

namespace Dratavo.Common.Platform
{
    /// <summary>
    /// Each property compares only Environment.OSVersion.Platform, so the three flags are mutually
    /// exclusive; an unlisted PlatformID makes all three false.
    /// </summary>
    public class PlatformService : IPlatformService
    {
        public bool IsMacOS { get { return Environment.OSVersion.Platform == PlatformID.MacOSX; } }

        public bool IsWindowsOS { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

        public bool IsUnixOS { get { return Environment.OSVersion.Platform == PlatformID.Unix; } }
    }
}
