using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Settings.Migration
{
    /// <summary>
    /// Represents settings that determine if other plugins should be loaded.
    /// </summary>
    public class PluginSettingsInfo : IDesktopAdapterModel
    {
        #region Accessors
        /// <summary>
        /// Gets or sets if Minecraft installation is possible on the current system.
        /// </summary>
        public Boolean Minecraft { get; set; }

        /// <summary>
        /// Gets or sets if the My Games plugin should be loaded.
        /// </summary>
        public Boolean MyGames { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginSettingsInfo"/> class, and returns an instance describing the current plugin settings.
        /// </summary>
        public PluginSettingsInfo(Boolean minecraft, Boolean myGames)
        {
            // Both flags are stored exactly as passed, with no defaults or checks. The setters
            // stay public, so the migration can change either flag after construction.
            Minecraft = minecraft;
            MyGames = myGames;
        }
        #endregion
    }
}
