using System;
using System.IO;
using System.Runtime.InteropServices;
using Dratavo.Domain.Minecraft.Launcher;

namespace Dratavo.Platform.Adapter.Games.Minecraft
{
    /// <summary>
    /// The default Minecraft root of the platform: %appdata%\.minecraft on Windows,
    /// ~/Library/Application Support/minecraft on macOS, ~/.minecraft elsewhere.
    /// </summary>
    public class MinecraftPathResolver : IMinecraftPathResolver
    {
        public string GetDefaultMinecraftRoot()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".minecraft");
            }

            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? Path.Combine(home, "Library", "Application Support", "minecraft")
                : Path.Combine(home, ".minecraft");
        }
    }
}
