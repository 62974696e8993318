using System;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// Snapshot of one game instance for debug output; fields are plain values set by the caller.
    /// </summary>
    public class GameInstanceDebugData
    {
        /// <summary>   Gets or sets the unique identifier. </summary>
        ///
        /// <value> The unique identifier. </value>

        public string Guid { get; set; }

        /// <summary>   Gets or sets the name. </summary>
        ///
        /// <value> The name. </value>

        public string Name { get; set; }

        /// <summary>   Gets or sets the install path. </summary>
        ///
        /// <value> The full pathname of the install file. </value>

        public string InstallPath { get; set; }

        /// <summary>   Get the number of debug installed addons. </summary>
        ///
        /// <value> The debug installed addon count. </value>

        public int DebugInstalledAddonCount { get; set; }

        /// <summary>   Gets or sets a value indicating whether this object is migrated. </summary>
        ///
        /// <value> True if this object is migrated, false if not. </value>

        public bool IsMigrated { get; set; }

        /// <summary>   Gets or sets a value indicating whether this object is enabled. </summary>
        ///
        /// <value> True if this object is enabled, false if not. </value>

        public bool IsEnabled { get; set; }

        /// <summary>   Gets or sets a value indicating whether this object is valid. </summary>
        ///
        /// <value> True if this object is valid, false if not. </value>

        public bool IsValid { get; set; }
    }
}
