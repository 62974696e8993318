using System.IO;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Settings.Minecraft;

namespace Dratavo.Games.Minecraft.Launcher
{
    /// <summary>
    /// Whether the launcher that MinecraftLauncherInstallTask puts under a Minecraft root is there:
    /// its "minecraft-launcher" binary in the root's Install folder, where LaunchMinecraftTask
    /// starts it. Offline it can't be downloaded, so only an installed one counts.
    /// </summary>
    public class MCLauncherInstallationValidator : IMCLauncherInstallationValidator
    {
        public bool Validate(string minecraftRoot)
        {
            var installRoot = new MinecraftSettings { MinecraftRoot = minecraftRoot }.InstallRoot;
            return installRoot != null && File.Exists(Path.Combine(installRoot, "minecraft-launcher"));
        }
    }
}
