namespace Dratavo.Domain.Settings.Minecraft
{
    /// <summary>
    /// Preference for using a certain release
    /// </summary>
    public enum MinecraftPreferredReleaseOption
    {
        /// <summary>
        /// Zero is Release, which is the default.
        /// </summary>
        Release = 0,
        Beta = 1,
        Alpha = 2
    }
}
