namespace Dratavo.Plugin
{
    /// <summary>
    /// Platform names for SupportedOSPlatform attributes.
    /// </summary>
    internal static class OSPlatformNames
    {
        public const string Windows = "windows";
        public const string Osx = "macos";
        public const string Linux = "linux";
    }
}
