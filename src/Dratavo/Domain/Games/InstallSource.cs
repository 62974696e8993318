namespace Dratavo.Domain.Games
{
    public enum InstallSource
    {
        /// <summary>
        /// Default is zero, so unset values read as Default rather than DeepLink.
        /// </summary>
        Default = 0,
        DeepLink = 1,
        // The source the operation retry (Dratavo.TechService) gives a Minecraft modpack install.
        FTB = 2,
    }
}
