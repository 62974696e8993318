using System;
using System.Runtime.InteropServices;

namespace Dratavo.Common.Platform
{
    /// <summary>
    /// IsWindowsOS and IsUnixOS compare only Environment.OSVersion.Platform and are mutually exclusive;
    /// IsMacOS also asks RuntimeInformation, so on macOS it is true together with IsUnixOS.
    /// An unlisted PlatformID makes all three false.
    /// </summary>
    public class PlatformService : IPlatformService
    {
        public bool IsMacOS { get { return Environment.OSVersion.Platform == PlatformID.MacOSX || RuntimeInformation.IsOSPlatform(OSPlatform.OSX); } }

        public bool IsWindowsOS { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

        public bool IsUnixOS { get { return Environment.OSVersion.Platform == PlatformID.Unix; } }
    }
}
