/*
 * Three release channel preferences, numbered from zero in declaration order: Release, Beta,
 * Alpha.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft
{
    public enum MinecraftPreferredReleaseOption
    {
        Release,
        Beta,
        Alpha
    }
}
