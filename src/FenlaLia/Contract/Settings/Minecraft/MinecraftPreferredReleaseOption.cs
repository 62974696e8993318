namespace FenlaLia.Contract.Settings.Minecraft
{
    /// <summary>
    /// Describes the Minecraft releases that can be selected
    /// </summary>
    public enum MinecraftPreferredReleaseOption
    {
        /// <summary>
        /// Normal stable releases
        /// </summary>
        Release,

        /// <summary>
        /// Major updates, nearly release type
        /// </summary>
        Beta,

        /// <summary>
        /// Next-gen features
        /// </summary>
        Alpha
    }
}
