using System;
using System.IO;
using Newtonsoft.Json;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft;

namespace Dratavo.Radium.DesktopService.Features.Mods.Settings
{
    /// <summary>   Model that represents Minecraft settings. </summary>
    public class MinecraftSettings : IDesktopServiceModel
    {
        /// <summary>
        /// Backing field for MinecraftRoot; null or empty means the default root under Documents is
        /// used.
        /// </summary>
        [JsonIgnore]
        public string _minecraftRoot;

        /// <summary>
        /// Receives whatever the LauncherMethod setter is given; the LauncherMethod getter never
        /// reads it.
        /// </summary>
        [JsonIgnore]
        public MinecraftLauncherMethod? _launcherMethod = null;

        /// <summary>
        /// Builds the default root by formatting MCConstants.RootDirectoryMask with the Documents
        /// path.
        /// </summary>
        public static string GetDefaultMinecraftRoot()
        {
            return String.Format(MCConstants.RootDirectoryMask, GetDocumentsPath());
        }

        /// <summary>
        /// Appends "Documents" to the Personal special folder rather than using a dedicated
        /// documents folder value.
        /// </summary>
        private static string GetDocumentsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Documents");
        }

        /// <summary>
        /// Never returns null or empty: an unset or empty value falls back to the default root, so
        /// a blank saved setting still yields a usable path.
        /// </summary>
        [JsonProperty(PropertyName = "minecraftRoot", NullValueHandling = NullValueHandling.Ignore)]
        public string MinecraftRoot
        {
            get
            {
                if(!String.IsNullOrEmpty(_minecraftRoot))
                {
                    return _minecraftRoot;
                }
                return MinecraftSettings.GetDefaultMinecraftRoot();
            }
            set
            {
                _minecraftRoot = value;
            }
        }

        /// <summary>   Gets or sets the preferred Minecraft release file type to download. </summary>
        ///
        /// <value> The preferred Minecraft release file type to download. </value>
        [JsonProperty(PropertyName = "preferredRelease", NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftPreferredReleaseOption PreferredRelease { get; set; }

        /// <summary>   Gets or sets a value indicating whether desktop resolution is used in place of manually set resolution values. </summary>
        ///
        /// <value> True if desktop resolution will be used, false if not. </value>

        [JsonProperty(PropertyName = "useDesktopResolution", NullValueHandling = NullValueHandling.Ignore)]
        public bool UseDesktopResolution { get; set; }

        /// <summary>   Gets or sets the width of the resolution. </summary>
        ///
        /// <value> The width of the resolution. </value>

        [JsonProperty(PropertyName = "resolutionWidth", NullValueHandling = NullValueHandling.Ignore)]
        public int ResolutionWidth { get; set; }

        /// <summary>   Gets or sets the height of the resolution. </summary>
        ///
        /// <value> The height of the resolution. </value>

        [JsonProperty(PropertyName = "resolutionHeight", NullValueHandling = NullValueHandling.Ignore)]
        public int ResolutionHeight { get; set; }

        /// <summary>
        /// The max amount of memory (in MB) that can be allocated to any instance of Minecraft.
        /// </summary>
        [JsonProperty(PropertyName = "maxMemoryAllocation", NullValueHandling = NullValueHandling.Ignore)]
        public int MaxMemoryAllocation { get; set; }

        /// <summary>   Gets or sets the launcher visibility. </summary>
        ///
        /// <value> The launcher visibility. </value>

        [JsonProperty(PropertyName = "launcherVisibility", NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftLauncherVisibilityOption LauncherVisibility { get; set; }

        /// <summary>   Gets or sets the number of profile backups. </summary>
        ///
        /// <value> The profile backups. </value>

        [JsonProperty(PropertyName = "profileBackups", NullValueHandling = NullValueHandling.Ignore)]
        public int ProfileBackups { get; set; }

        /// <summary>   Gets or sets additional java arguments. </summary>
        ///
        /// <value> The additional java arguments. </value>

        [JsonProperty(PropertyName = "additionalJavaArguments", NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalJavaArguments { get; set; }

        /// <summary>
        /// Always reads back as UseJarLauncher whatever was assigned or deserialized, so saved
        /// settings always write UseJarLauncher.
        /// </summary>
        [JsonProperty(PropertyName = "launcherMethod", NullValueHandling = NullValueHandling.Ignore)]
        public MinecraftLauncherMethod LauncherMethod {
            get { return MinecraftLauncherMethod.UseJarLauncher; }
            set { _launcherMethod = value; }
        }

        [JsonProperty(PropertyName = "javaExecutable", NullValueHandling = NullValueHandling.Ignore)]
        public string JavaExecutable { get; set; }

        /// <summary>   Gets display text for the launcher visibility. </summary>
        ///
        /// <value> The launcher visibility string. </value>

        [JsonIgnore]
        public string LauncherVisibilityString
        {
            get
            {
                // Unknown enum values fall back to the same text as Close.
                switch (LauncherVisibility)
                {
                    case MinecraftLauncherVisibilityOption.Close:
                        return "close launcher when game starts";
                    case MinecraftLauncherVisibilityOption.Keep:
                        return "keep the launcher open";
                    case MinecraftLauncherVisibilityOption.Hide:
                        return "hide launcher and re-open when game closes";
                    default:
                        return "close launcher when game starts";
                }
            }
        }

        /// <summary>   Gets the preferred release file This value is used when selecting the Minecraft release file to download. </summary>
        ///
        /// <value> The preferred release file. </value>

        [JsonIgnore]
        public ProjectFileReleaseType PreferredReleaseFile
        {
            get
            {
                // Maps the settings enum onto the addon service release type; unknown values fall
                // back to Release.
                switch (PreferredRelease)
                {
                    case MinecraftPreferredReleaseOption.Release:
                        return ProjectFileReleaseType.Release;
                    case MinecraftPreferredReleaseOption.Alpha:
                        return ProjectFileReleaseType.Alpha;
                    case MinecraftPreferredReleaseOption.Beta:
                        return ProjectFileReleaseType.Beta;
                    default:
                        return ProjectFileReleaseType.Release;
                }
            }
        }

        /// <summary>   Gets the install root.
        /// Equivalent to RadiumApp.FileSystem.Combine(MinecraftRoot, "Install")
        /// </summary>
        ///
        /// <value> The install root. </value>

        [JsonIgnore]
        public string InstallRoot
        {
            get
            {
                // MinecraftRoot never returns null, so this guard and the ones in the other roots
                // never trigger.
                if (MinecraftRoot == null) { return null; }
                return Path.Combine(MinecraftRoot, "Install");
            }
        }
        
        /// <summary>   Gets the version root. 
        /// Equivalent to RadiumApp.FileSystem.Combine(MinecraftRoot, "Install", "versions")
        /// </summary>
        ///
        /// <value> The version root. </value>

        [JsonIgnore]
        public string VersionRoot {
            get
            {
                // Derived from InstallRoot, so the result is MinecraftRoot\Install\versions.
                if (InstallRoot == null) { return null; }
                return Path.Combine(InstallRoot, "versions");
            }
        }

        /// <summary>
        /// Gets the library root.
        /// Equivalent to RadiumApp.FileSystem.Combine(MinecraftRoot, "Install", "libraries")
        /// </summary>
        ///
        /// <value> The library root. </value>
        [JsonIgnore]
        public string LibraryRoot {
            get {
                if (InstallRoot == null) { return null; }
                return Path.Combine(InstallRoot, "libraries");
            }
        }

        /// <summary>   Gets the instance root.
        /// Equivalent to RadiumApp.FileSystem.Combine(MinecraftRoot, "Instances")
        /// </summary>
        ///
        /// <value> The instance root. </value>

        [JsonIgnore]
        public string InstanceRoot
        {
            get {
                if (MinecraftRoot == null) { return null; }
                return Path.Combine(MinecraftRoot, "Instances");
            }
        }

        /// <summary>
        /// Gets the download root.
        /// Equivalent to RadiumApp.FileSystem.Combine(MinecraftRoot, "Downloads").
        /// </summary>
        ///
        /// <value> The download root. </value>
        [JsonIgnore]
        public string DownloadRoot
        {
            get {
                if (MinecraftRoot == null) { return null; }
                return Path.Combine(MinecraftRoot, "Downloads");
            }
        }

        /// <summary>
        /// Gets the backup root.
        /// Equivalent to RadiumApp.FileSystem.Combine(MinecraftRoot, "Backups").
        /// </summary>
        /// 
        /// <value> The backup root. </value>
        [JsonIgnore]
        public string BackupRoot
        {
            get
            {
                if (MinecraftRoot == null) { return null; }
                return Path.Combine(MinecraftRoot, "Backups");
            }
        }

        /// <summary>
        /// Same pattern as the other roots: MinecraftRoot\Export.
        /// </summary>
        [JsonIgnore]
        public string ExportRoot
        {
            get {
                if (MinecraftRoot == null) { return null; }
                return Path.Combine(MinecraftRoot, "Export");
            }
        }

        /// <summary>
        /// Sits under InstallRoot rather than MinecraftRoot: MinecraftRoot\Install\runtime.
        /// </summary>
        [JsonIgnore]
        public string RuntimeRoot
        {
            get
            {
                if (MinecraftRoot == null) { return null; }
                return Path.Combine(InstallRoot, "runtime");
            }
        }
    }
}
