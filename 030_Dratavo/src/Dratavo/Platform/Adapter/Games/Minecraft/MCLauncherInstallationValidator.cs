using System.IO;
using Dratavo.Domain.Minecraft.Launcher;

namespace Dratavo.Platform.Adapter.Games.Minecraft
{
    /// <summary>
    /// A Minecraft installation counts as valid when its root folder holds the launcher's
    /// launcher_profiles.json.
    /// </summary>
    public class MCLauncherInstallationValidator : IMCLauncherInstallationValidator
    {
        public bool Validate(string minecraftRoot)
        {
            return !string.IsNullOrEmpty(minecraftRoot) && File.Exists(Path.Combine(minecraftRoot, "launcher_profiles.json"));
        }
    }
}
