namespace Dratavo.Domain.Settings.Minecraft
{
    using System.IO;

    using Dratavo.Domain.Projects.Files;

    /// <summary>
    /// Minecraft layer of the settings; MinecraftRoot is the base of every derived folder below.
    /// </summary>
    public class MinecraftSettings
    {
        private string _minecraftRoot;

        public string MinecraftRoot
        {
            get => _minecraftRoot;
            set { _minecraftRoot = value; }
        }

        /// <summary>
        /// The release type of minecraft to be used as a fallback when preference does not exist
        /// </summary>
        public MinecraftPreferredReleaseOption? PreferredRelease { get; set; }

        /// <summary>
        /// Minecraft modpack default settings
        /// </summary>
        public MinecraftModpackOptions MinecraftModpackDefaultOptions { get; set; }

        /// <summary>
        /// Setting to see if we want Minecraft modpacks to set some launcher defaults
        /// </summary>
        public bool? EnableModpackDefaultSettings { get; set; }

        /// <summary>
        /// Contains an override containing download urls for the minecraft launcher
        /// to update the cache (will be the same as the current values in MinecraftPlatformOptions
        /// if not set)
        /// </summary>
        public MinecraftLauncherOverride LauncherOverride { get; set; }

        /// <summary>
        /// Executable that should be used to launch forge instead of the embedded java.exe
        /// </summary>
        public string ForgeJavaExecutable { get; set; }

        /// <summary>
        /// The maximum amount of memory in MB that minecraft is allowed to access
        /// </summary>
        public int? MaxMemoryAllocation { get; set; }

        /// <summary>
        /// Layer setting that controls whether or not we should set the max memory to recommended
        /// or not
        /// </summary>
        public bool? UseRecommendedMemoryAllocation { get; set; }

        /// <summary>
        /// The approximate amount of minecraft profile backups to save in storage
        /// </summary>
        public int? ProfileBackups { get; set; }

        /// <summary>
        /// If true, we will write out the debug log files.
        /// </summary>
        public bool? CreateDebugLog { get; set; }

        /// <summary>
        /// The number of seconds before the app will check for Minecraft Modpack updates
        /// </summary>
        public int? ModpackUpdateCheckInterval { get; set; }

        /// <summary>
        /// Overlays another settings layer onto this one: only values the other layer sets replace
        /// current ones, and a null layer changes nothing.
        /// </summary>
        public void Assign(MinecraftSettings settings)
        {
            if (settings == null)
                return;

            // A null root in the incoming layer keeps the current root, so a layer cannot clear
            // it.
            MinecraftRoot = settings.MinecraftRoot ?? MinecraftRoot;

            if (settings.PreferredRelease.HasValue)
                PreferredRelease = settings.PreferredRelease.Value;

            if (settings.ForgeJavaExecutable != null)
                ForgeJavaExecutable = settings.ForgeJavaExecutable;

            if (settings.ProfileBackups.HasValue)
                ProfileBackups = settings.ProfileBackups.Value;

            if (settings.EnableModpackDefaultSettings.HasValue)
                EnableModpackDefaultSettings = settings.EnableModpackDefaultSettings.Value;

            // The options object is taken by reference, not copied, so later edits to it show
            // through here.
            if (settings.MinecraftModpackDefaultOptions != null)
                MinecraftModpackDefaultOptions = settings.MinecraftModpackDefaultOptions;

            // LauncherOverride, MaxMemoryAllocation, UseRecommendedMemoryAllocation and
            // CreateDebugLog are not merged by Assign.
            if (settings.ModpackUpdateCheckInterval.HasValue)
                ModpackUpdateCheckInterval = settings.ModpackUpdateCheckInterval.Value;
        }

        /// <summary>
        /// All derived folders are null while the root is null; for example root "C:\MC" gives
        /// "C:\MC\Install".
        /// </summary>
        public string InstallRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Install");

        /// <summary>
        /// An unset or unknown preference falls back to Release.
        /// </summary>
        public ProjectFileReleaseType PreferredReleaseFile => PreferredRelease switch
        {
            MinecraftPreferredReleaseOption.Release => ProjectFileReleaseType.Release,
            MinecraftPreferredReleaseOption.Alpha => ProjectFileReleaseType.Alpha,
            MinecraftPreferredReleaseOption.Beta => ProjectFileReleaseType.Beta,
            _ => ProjectFileReleaseType.Release
        };

        /// <summary>
        /// Nested under InstallRoot, so a root of "C:\MC" gives "C:\MC\Install\versions".
        /// </summary>
        public string VersionRoot => InstallRoot == null ? null : Path.Combine(InstallRoot, "versions");

        public string LibraryRoot => InstallRoot == null ? null : Path.Combine(InstallRoot, "libraries");

        public string InstanceRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Instances");

        public string DownloadRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Downloads");

        public string BackupRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Backups");

        public string ExportRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Export");

        /// <summary>
        /// Guarded by MinecraftRoot; InstallRoot is non-null whenever MinecraftRoot is, so the
        /// combine gets a path.
        /// </summary>
        public string JavaRuntimeRoot => MinecraftRoot == null ? null : Path.Combine(InstallRoot, "java");
    }
}
