/*
 * Holds string constants naming modpack folders, files, file suffixes and a header, plus a
 * DisabledFiles array built partly from them.
 */
namespace Dratavo.Domain.Modpacks
{
    public static class ModpackConstants
    {
        public const string BackupsFolderName = "backups";
        public const string ModsFolderName = "mods";
        public const string ManifestFilename = "manifest.json";
        public const string ModListHtmlFilename = "modlist.html";
        public const string OverridesFolder = "overrides";
        /// <summary>
        /// Includes its leading dot, as CFModpackFormat does.
        /// </summary>
        public const string DisabledMask = ".disabled";
        public const string InstanceSettingsFilename = "modpackinstance.json";
        public const string ProfileImageDirectoryName = "profileImage";
        public const string CFModpackFormat = ".cfmodpack";
        public const string ModpacksFolderName = "modpacks";
        public const string EleriumModpackHeader = "x-elerium-packfileid";

        /// <summary>
        /// Reuses InstanceSettingsFilename and ModListHtmlFilename, so renaming either constant
        /// also changes this list.
        /// </summary>
        public static readonly string[] DisabledFiles =
        {
            InstanceSettingsFilename,
            ModListHtmlFilename,
            ".fenlalia",
            "usernamecache.json"
        };
    }
}
