using System;
using System.Collections.Generic;
using Dratavo.Domain.Minecraft.Launcher;
using Microsoft.Win32;

namespace Dratavo.Games.Minecraft.Launcher
{
    /// <summary>
    /// The launchers LaunchMinecraftTask can start here: the classic one it installs, always, and
    /// the Microsoft Store one on Windows when its protocol (LauncherHelper's
    /// kMicrosoftMCLauncherProtocol) is registered, since it is started through that URI.
    /// </summary>
    public class MinecraftLauncherTypesResolver : IMinecraftLauncherTypesResolver
    {
        public IEnumerable<LauncherType> ResolveLauncherTypes()
        {
            yield return LauncherType.Classic;

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (var key = Registry.ClassesRoot.OpenSubKey(LauncherHelper.kMicrosoftMCLauncherProtocol))
                {
                    if (key != null)
                    {
                        yield return LauncherType.MicrosoftStore;
                    }
                }
            }
        }
    }
}
