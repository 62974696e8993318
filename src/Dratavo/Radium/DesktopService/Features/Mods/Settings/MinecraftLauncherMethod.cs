namespace Dratavo.Radium.DesktopService.Features.Mods.Settings
{
    /// <summary>
    /// Default for the launcher method; matches the value the LauncherMethod getter always returns.
    /// </summary>
    public static class MinecraftLauncherMethodDefault
    {
        /// <summary>   Gets the default value for the launcher method. </summary>
        ///
        /// <value> The value. </value>

        public static MinecraftLauncherMethod Value
        {
            get { return MinecraftLauncherMethod.UseJarLauncher; }
        }
    }

    /// <summary>
    /// Member order sets the underlying values, UseNativeLauncher 0 and UseJarLauncher 1.
    /// </summary>
    public enum MinecraftLauncherMethod
    {
        /// <summary> Launch Minecraft using Officials Minecraft Launcher. </summary>
        UseNativeLauncher,

        /// <summary> Use Radium's internal Minecraft launcher to launch Minecraft. </summary>
        UseJarLauncher
    }
}
