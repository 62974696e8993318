namespace Dratavo.Radium.DesktopService.Features.Mods.Settings
{
    /// <summary>
    /// Close is member 0, so it is the value of an unset setting and the text fallback.
    /// </summary>
    public enum MinecraftLauncherVisibilityOption
    {
        /// <summary>   Close the launcher when the game starts. </summary>
        Close,
        /// <summary>   Keep the launcher open while Minecraft is running. </summary>
        Keep,
        /// <summary>   Hide the launcher while Minecraft is running, and reopen it when the game closes. </summary>
        Hide,
    }
}
