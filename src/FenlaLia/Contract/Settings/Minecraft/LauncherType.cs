namespace FenlaLia.Contract.Settings.Minecraft
{
    /// <summary>
    /// Different Minecraft launchers
    /// </summary>
    public enum LauncherType
    {
        /// <summary>
        /// Classic launcher from Mojang
        /// </summary>
        Classic,

        /// <summary>
        /// Launcher from the Microsoft store
        /// </summary>
        MicrosoftStore
    }
}
