using Dratavo.Domain.Minecraft.Launcher;
using RadiumMinecraftSettings = Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft.MinecraftSettings;

namespace Dratavo.Games.Minecraft.Launcher
{
    /// <summary>
    /// The default Minecraft root, where the settings factory and the "default location" request
    /// start: the one the Radium settings model falls back to (landezo/minecraft under the
    /// user's Documents folder).
    /// </summary>
    public class MinecraftPathResolver : IMinecraftPathResolver
    {
        public string GetDefaultMinecraftRoot()
        {
            return RadiumMinecraftSettings.GetDefaultMinecraftRoot();
        }
    }
}
