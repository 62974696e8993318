/*
 * Values follow declaration order: Close 0, Keep 1, Hide 2.
 */
namespace FenlaLia.Contract.Settings.Minecraft
{
    public enum MinecraftLauncherVisibilityOption
    {
        Close,
        Keep,
        Hide,
    }
}
