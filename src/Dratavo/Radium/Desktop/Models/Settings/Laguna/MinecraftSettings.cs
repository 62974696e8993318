/*
 * Holds the Minecraft launcher settings that Newtonsoft.Json reads and writes under camelCase
 * keys, and derives a folder layout from them. Two values are stored as "maybe unset": the root
 * folder and the launcher method. Their public properties are JSON-ignored and substitute a
 * default on every read, so the saved file keeps only what the user actually chose. The path
 * properties are all computed on each read from MinecraftRoot, so changing the root moves every
 * derived folder at once. Two getters translate enum choices into a resource key string and a
 * FileType.
 */
using System;
using System.IO;
using Dratavo.AddOns;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Minecraft;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
    public class MinecraftSettings : IDesktopAdapterModel
    {
        #region Properties\Public

        /// <summary>
        /// Builds the default root by formatting MCConstants.RootDirectoryMask with the Personal
        /// folder path; it is recomputed on each call and never stored.
        /// </summary>
        public static string GetDefaultMinecraftRoot()
        {
            return String.Format(MCConstants.RootDirectoryMask, GetVisibleAppDataPath());
        }

        private static string GetVisibleAppDataPath()
        {
            // SpecialFolder.Personal is the user's documents folder on Windows.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Only this raw field is persisted, because the public property is ignored. The JSON
        /// therefore holds null or empty until the user sets a root, rather than a frozen copy of
        /// the default.
        /// </summary>
        [JsonPropertyAttribute("minecraftRoot")]
        private string _minecraftRoot;

        [JsonIgnore]
        public string MinecraftRoot {
            get
            {
                // A null or an empty string both fall back to the default, so clearing the setting
                // to "" reverts to the Personal-based path.
                if(!String.IsNullOrEmpty(_minecraftRoot))
                {
                    return _minecraftRoot;
                }
                return GetDefaultMinecraftRoot();
            }
            set
            {
                _minecraftRoot = value;
            }
        }
            /// <summary>
            /// A missing JSON key leaves the enum's zero value here.
            /// </summary>
            private MinecraftPreferredReleaseOption _preferredRelease;
        [JsonPropertyAttribute("preferredRelease")]
        public MinecraftPreferredReleaseOption PreferredRelease {
            get
            {
                return _preferredRelease;
            }
            set
            {
                _preferredRelease = value;
            }
        }
        
        private bool _useDesktopResolution;
        [JsonPropertyAttribute("useDesktopResolution")]
        public bool UseDesktopResolution {
            get
            {
                return _useDesktopResolution;
            }
            set
            {
                _useDesktopResolution = value;
            }
        }
        
        /// <summary>
        /// Width and height are stored as given, with no range or aspect check; a missing key
        /// leaves 0.
        /// </summary>
        private int _resolutionWidth;
        [JsonPropertyAttribute("resolutionWidth")]
        public int ResolutionWidth {
            get
            {
                return _resolutionWidth;
            }
            set
            {
                _resolutionWidth = value;
            }
        }
        
        private int _resolutionHeight;
        [JsonPropertyAttribute("resolutionHeight")]
        public int ResolutionHeight {
            get
            {
                return _resolutionHeight;
            }
            set
            {
                _resolutionHeight = value;
            }
        }
        
        /// <summary>
        /// No bounds are applied to the memory limit in this class; a missing key leaves 0.
        /// </summary>
        private int _maxMemoryAllocation;
        [JsonPropertyAttribute("maxMemoryAllocation")]
        public int MaxMemoryAllocation {
            get
            {
                return _maxMemoryAllocation;
            }
            set
            {
                _maxMemoryAllocation = value;
            }
        }

        /// <summary>
        /// Persisted through the nullable _launcherMethod, so "never chosen" (null) stays distinct
        /// from every enum value. A read then yields MinecraftLauncherMethodDefault.Value. Any
        /// assignment stores a concrete value, and after that the default is no longer followed.
        /// </summary>
        [JsonIgnore]
        public MinecraftLauncherMethod LauncherMethod {
            get
            {
                if(!_launcherMethod.HasValue)
                {
                    return MinecraftLauncherMethodDefault.Value;
                }
                return _launcherMethod.Value;
            }
            set
            {
                _launcherMethod = value;
            }
        }

        private MinecraftLauncherVisibilityOption _launcherVisibility;
        [JsonPropertyAttribute("launcherVisibility")]
        public MinecraftLauncherVisibilityOption LauncherVisibility {
            get
            {
                return _launcherVisibility;
            }
            set
            {
                _launcherVisibility = value;
            }
        }
        
        private int _profileBackups;
        [JsonPropertyAttribute("profileBackups")]
        public int ProfileBackups {
            get
            {
                return _profileBackups;
            }
            set
            {
                _profileBackups = value;
            }
        }
        
        private string _additionalJavaArguments;
        [JsonPropertyAttribute("additionalJavaArguments")]
        public string AdditionalJavaArguments {
            get
            {
                return _additionalJavaArguments;
            }
            set
            {
                _additionalJavaArguments = value;
            }
        }
        
        /// <summary>
        /// Nullable so that a missing or null "launcherMethod" key means "use the default" instead
        /// of the enum's zero value.
        /// </summary>
        [JsonPropertyAttribute("launcherMethod")]
        private MinecraftLauncherMethod? _launcherMethod;
        
        private string _javaExecutable;
        [JsonPropertyAttribute("javaExecutable")]
        public string JavaExecutable {
            get
            {
                return _javaExecutable;
            }
            set
            {
                _javaExecutable = value;
            }
        }

        /// <summary>
        /// Returns a resource key name rather than display text. Keep and Hide map to their own
        /// keys. Close, and any other value including an undefined cast integer, yields the Close
        /// key.
        /// </summary>
        public string LauncherVisibilityString
        {
            get
            {
                switch ( LauncherVisibility )
                {
                    case MinecraftLauncherVisibilityOption.Keep: return "MinecraftLauncherSettingLauncherVisibilityKeep";
                    case MinecraftLauncherVisibilityOption.Hide: return "MinecraftLauncherSettingLauncherVisibilityHide";
                    case MinecraftLauncherVisibilityOption.Close:
                    default: return "MinecraftLauncherSettingLauncherVisibilityClose";
                }
            }
        }

        /// <summary>
        /// Maps the preference onto the FileType used for picking files. Release, Alpha and Beta
        /// map one-to-one, and any other value falls back to Release.
        /// </summary>
        public FileType PreferredReleaseFile
        {
            get
            {
                switch ( PreferredRelease )
                {
                    case MinecraftPreferredReleaseOption.Release:   return FileType.Release;
                    case MinecraftPreferredReleaseOption.Alpha:     return FileType.Alpha;
                    case MinecraftPreferredReleaseOption.Beta:      return FileType.Beta;
                    default: return FileType.Release;
                }
            }
        }

        /// <summary>
        /// Install, versions and libraries form a two-level nest under the root, while instances,
        /// downloads, backups and exports sit directly under it. For example, with root R,
        /// VersionRoot is R/&lt;FolderInstall&gt;/&lt;FolderVersions&gt;.
        /// </summary>
        public string InstallRoot
        {
            get
            {
                if ( MinecraftRoot == null ) return null;
                return Path.Combine( MinecraftRoot, MCConstants.FolderInstall );
            }
        }
        
        /// <summary>
        /// Built on InstallRoot rather than MinecraftRoot, so a change to FolderInstall also moves
        /// the versions folder.
        /// </summary>
        public string VersionRoot
        {
            get
            {
                if ( InstallRoot == null ) return null;
                return Path.Combine( InstallRoot, MCConstants.FolderVersions );
            }
        }

        /// <summary>
        /// Like VersionRoot, this nests under InstallRoot.
        /// </summary>
        public string LibraryRoot
        {
            get
            {
                if ( InstallRoot == null ) return null;
                return Path.Combine( InstallRoot, MCConstants.FolderLibraries );
            }
        }

        /// <summary>
        /// Combined with the platform separator by Path.Combine, and recomputed from the current
        /// MinecraftRoot on every read.
        /// </summary>
        public string InstanceRoot
        {
            get
            {
                if ( MinecraftRoot == null ) return null;
                return Path.Combine( MinecraftRoot, MCConstants.FolderInstances );
            }
        }

        public string DownloadRoot
        {
            get
            {
                if ( MinecraftRoot == null ) return null;
                return Path.Combine( MinecraftRoot, MCConstants.FolderDownloads );
            }
        }

        public string BackupRoot
        {
            get
            {
                if ( MinecraftRoot == null ) return null;
                return Path.Combine( MinecraftRoot, MCConstants.FolderBackups );
            }
        }

        public string ExportRoot
        {
            get
            {
                if ( MinecraftRoot == null ) return null;
                return Path.Combine( MinecraftRoot, MCConstants.FolderExports );
            }
        }

        #endregion
    }
}
