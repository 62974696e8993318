using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dratavo.Domain.Minecraft.Launcher;

namespace Dratavo.Platform.Adapter.Games.Minecraft
{
    /// <summary>
    /// The classic launcher runs on every platform; the Microsoft Store launcher only on Windows.
    /// </summary>
    public class MinecraftLauncherTypesResolver : IMinecraftLauncherTypesResolver
    {
        public IEnumerable<LauncherType> ResolveLauncherTypes()
        {
            yield return LauncherType.Classic;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                yield return LauncherType.MicrosoftStore;
            }
        }
    }
}
