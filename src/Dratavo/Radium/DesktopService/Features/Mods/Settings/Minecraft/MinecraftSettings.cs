/*
 * Holds Minecraft install and launch options and derives the whole folder layout from one root
 * directory. When the root is unset or empty, it falls back to MCConstants.RootDirectoryMask
 * filled with a Documents folder under the personal special folder. The options are nullable, so
 * Assign can merge a partial settings object onto an existing one. FromJson builds an instance
 * from a JObject or a JSON string. The path properties are recomputed from the root on every read.
 */
using System;
using System.IO;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Minecraft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft
{
    public class MinecraftSettings : IDesktopServiceModel
    {
        /// <summary>
        /// Stored root. When this is null or empty, the MinecraftRoot getter returns the default
        /// root instead.
        /// </summary>
        private string _minecraftRoot;

        public static string GetDefaultMinecraftRoot()
        {
            return string.Format(MCConstants.RootDirectoryMask, GetUserProfilePath());
        }

        public string MinecraftRoot
        {
            get => string.IsNullOrEmpty(_minecraftRoot) ? GetDefaultMinecraftRoot() : _minecraftRoot;
            set => _minecraftRoot = value;
        }

        /// <summary>
        /// A null option means "unset": Assign leaves the target's value alone for it, and
        /// PreferredReleaseFile treats it as Release.
        /// </summary>
        public MinecraftPreferredReleaseOption? PreferredRelease { get; set; } = null;
        public bool? UseDesktopResolution { get; set; } = null;
        public int? ResolutionWidth { get; set; } = null;
        public int? ResolutionHeight { get; set; } = null;
        public MinecraftLauncherOverride LauncherOverride { get; set; } = null;
        public MinecraftLauncherVisibilityOption? LauncherVisibility { get; set; }
        public string JavaExecutable { get; set; } = null;
        public int? MaxMemoryAllocation { get; set; } = null;
        public string AdditionalJavaArguments { get; set; } = null;
        public int? ProfileBackups { get; set; } = null;

        /// <summary>
        /// Merges another settings object into this one. A null argument changes nothing. Nullable
        /// values are copied only when they have a value, and reference values only when they are
        /// non-null. For example, if this object has ResolutionWidth 1920 and the incoming one has
        /// a null width and a height of 1080, the result keeps width 1920 and takes height 1080.
        /// </summary>
        public void Assign(MinecraftSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            MinecraftRoot = settings.MinecraftRoot ?? MinecraftRoot;

            if (settings.PreferredRelease.HasValue)
            {
                PreferredRelease = settings.PreferredRelease.Value;
            }

            if (settings.UseDesktopResolution.HasValue)
            {
                UseDesktopResolution = settings.UseDesktopResolution.Value;
            }

            if (settings.ResolutionWidth.HasValue)
            {
                ResolutionWidth = settings.ResolutionWidth.Value;
            }

            if (settings.ResolutionHeight.HasValue)
            {
                ResolutionHeight = settings.ResolutionHeight.Value;
            }

            // Only the reference is copied, so both settings objects then share the same
            // MinecraftLauncherOverride instance.
            if (settings.LauncherOverride != null)
            {
                LauncherOverride = settings.LauncherOverride;
            }

            if (settings.LauncherVisibility.HasValue)
            {
                LauncherVisibility = settings.LauncherVisibility.Value;
            }

            if (settings.JavaExecutable != null)
            {
                JavaExecutable = settings.JavaExecutable;
            }

            if (settings.MaxMemoryAllocation.HasValue)
            {
                MaxMemoryAllocation = settings.MaxMemoryAllocation.Value;
            }

            if (settings.AdditionalJavaArguments != null)
            {
                AdditionalJavaArguments = settings.AdditionalJavaArguments;
            }

            if (settings.ProfileBackups.HasValue)
            {
                ProfileBackups = settings.ProfileBackups.Value;
            }
        }

        /// <summary>
        /// A JObject is converted directly and anything else is cast to string. A cast failure or a
        /// parse error comes back wrapped in a generic exception.
        /// </summary>
        public static MinecraftSettings FromJson(object json)
        {
            try
            {
                if (json is JObject jsonObject)
                {
                    return jsonObject.ToObject<MinecraftSettings>();
                }

                return JsonConvert.DeserializeObject<MinecraftSettings>((string) json);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid parameter(s)", ex);
            }
        }

        /// <summary>
        /// For example, a root of C:\Games\MC gives C:\Games\MC\Install. This property has no
        /// JsonIgnore, so it is serialized along with the settings.
        /// </summary>
        public string InstallRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Install");

        /// <summary>
        /// Null, and any value other than Keep or Hide, produce the close-on-start text.
        /// </summary>
        public string LauncherVisibilityString
        {
            get
            {
                if (!LauncherVisibility.HasValue)
                {
                    return "close launcher when game starts";
                }

                switch (LauncherVisibility.Value)
                {
                    case MinecraftLauncherVisibilityOption.Keep:
                        return "keep the launcher open";
                    case MinecraftLauncherVisibilityOption.Hide:
                        return "hide launcher and re-open when game closes";
                    default:
                        return "close launcher when game starts";
                }
            }
        }

        /// <summary>
        /// Maps the preferred option to a ProjectFileReleaseType. Null or an unrecognized value
        /// falls back to Release.
        /// </summary>
        [JsonIgnore]
        public ProjectFileReleaseType PreferredReleaseFile
        {
            get
            {
                if (!PreferredRelease.HasValue)
                {
                    return ProjectFileReleaseType.Release;
                }

                switch (PreferredRelease.Value)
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

        /// <summary>
        /// Nested under InstallRoot, so the example root gives C:\Games\MC\Install\versions.
        /// LibraryRoot follows the same pattern.
        /// </summary>
        [JsonIgnore]
        public string VersionRoot => InstallRoot == null ? null : Path.Combine(InstallRoot, "versions");

        [JsonIgnore]
        public string LibraryRoot => InstallRoot == null ? null : Path.Combine(InstallRoot, "libraries");

        [JsonIgnore]
        public string InstanceRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Instances");

        [JsonIgnore]
        public string DownloadRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Downloads");

        [JsonIgnore]
        public string BackupRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Backups");

        [JsonIgnore]
        public string ExportRoot => MinecraftRoot == null ? null : Path.Combine(MinecraftRoot, "Export");

        /// <summary>
        /// Checks MinecraftRoot for null but builds the path from InstallRoot, giving
        /// C:\Games\MC\Install\runtime for the example root.
        /// </summary>
        [JsonIgnore]
        public string RuntimeRoot => MinecraftRoot == null ? null : Path.Combine(InstallRoot, "runtime");

        //Might not be this simple, this is very much dependent on the User's environment.
        private static string GetUserProfilePath()
        {
            // Appends a Documents folder to the path Environment reports for the Personal special
            // folder. GetDefaultMinecraftRoot passes the result into the root mask.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Documents");
        }
    }
}
