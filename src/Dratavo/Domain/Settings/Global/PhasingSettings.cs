/*
 * Two feature switches: the per-profile Java version override and local Minecraft mods.
 */
namespace Dratavo.Domain.Settings.Global
{
    public class PhasingSettings
    {
        public bool PerProfileJavaVersionOverride { get; set; }

        public bool MinecraftLocalMods { get; set; }
    }
}
