/*
 * Three launcher visibility choices, numbered from zero in declaration order: Close, Keep, Hide.
 */
namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft
{
    public enum MinecraftLauncherVisibilityOption
    {
        Close,
        Keep,
        Hide
    }
}
