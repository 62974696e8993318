namespace Dratavo.Radium.DesktopService.Features.Mods.Settings
{
    /// <summary>   Values that represent Minecraft file download types. </summary>
    public enum MinecraftPreferredReleaseOption
    {
        /// <summary>
        /// Release is 0, the value of an unset setting and the mapping fallback.
        /// </summary>
        Release,
        Beta,
        Alpha,
    }
}
