using Dratavo.AddOns;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Settings;
using System;
using System.Linq;

namespace Dratavo.Radium.Desktop.Models.Settings.Migration
{
    /// <summary>
    /// Represents local settings for the Minecraft module.
    /// </summary>
    public class MinecraftSettingsInfo : IDesktopAdapterModel
    {
        #region Accessors
        /// <summary>
        /// Gets or sets the root install location for Minecraft and mods.
        /// </summary>
        public String InstallLocation { get; set; }

        /// <summary>
        /// Gets or sets the location where version data is stored.
        /// </summary>
        public String VersionLocation { get; set; }

        /// <summary>
        /// Gets or sets the location where library data is stored.
        /// </summary>
        public String LibraryLocation { get; set; }

        /// <summary>
        /// Gets or sets the location where instance data is stored.
        /// </summary>
        public String InstanceLocation { get; set; }

        /// <summary>
        /// Gets or sets the location where cached download data is stored.
        /// </summary>
        public String DownloadLocation { get; set; }

        /// <summary>
        /// Gets or sets the location where backups are stored.
        /// </summary>
        public String BackupLocation { get; set; }

        /// <summary>
        /// Gets or sets the location where archived bundles are stored.
        /// </summary>
        public String ExportLocation { get; set; }

        /// <summary>
        /// Gets or sets the location where the minecraft client is executed from.
        /// </summary>
        public String MinecraftLocation { get; set; }

        /// <summary>
        /// Gets or sets if profile backups should happen automatically.
        /// </summary>
        public Boolean ProfileBackups { get; set; }

        /// <summary>
        /// Gets or sets the release type to automatically favor when installing a pack.
        /// </summary>
        public FileType PreferredRelease { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the minecraft launcher after it starts the game.
        /// </summary>
        public String LauncherVisibility { get; set; }

        /// <summary>
        /// Gets or sets the default screen width.
        /// </summary>
        public String ResolutionWidth { get; set; }

        /// <summary>
        /// Gets or sets the default screen height.
        /// </summary>
        public String ResolutionHeight { get; set; }

        /// <summary>
        /// Gets or sets if the current desktop resolution should override the default resolution.
        /// </summary>
        public Boolean UseDesktopResolution { get; set; }

        /// <summary>
        /// Gets or sets the maximum amount of memory Java can allocate for Minecraft.
        /// </summary>
        public Int32 MaxMemoryAllocation { get; set; }

        /// <summary>
        /// Gets or sets additional JVM arguments to be passed to Minecraft.
        /// </summary>
        public String AdditionalJavaArguments { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MinecraftSettingsInfo"/> class.
        /// </summary>
        public MinecraftSettingsInfo()
        {

        }
        #endregion
    }
}
