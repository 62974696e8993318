/*
 * Constant names and relative paths for locating Minecraft Dungeons installs, its launcher
 * settings file and its mod folder.
 */
namespace Dratavo.Radium.Games.Specs
{
    internal static class MinecraftDungeonsSpecs
    {
        /// <summary>
        /// Backslash-separated, so it joins Windows paths relative to the folder holding the
        /// executable.
        /// </summary>
        public const string GameModPathRelativeToExecutable = "Dungeons\\Content\\Paks\\~mods";
        public const string LauncherInstallFolder = ".minecraft";
        public const string LauncherSettingsFileName = "launcher_settings.json";
        public const string ProductLibraryDirPropertyName = "productLibraryDir";
        public const string ExeFileName = "Dungeons.exe";
        public const string LauncherInstallSubdir = "dungeons\\dungeons";
        public const string SteamInstallSubdir = "MinecraftDungeons";
        public const bool ShouldUnzipMods = true;
    }
}
