using System;

namespace FenlaLia.Contract.Mods.Files {
    /// <summary>
    /// Addon file dependency info
    /// </summary>
    public class AddonFileDependencyModel {
        /// <summary>
        /// Id of the other addon this file depends on
        /// </summary>
        public int AddonId { get; set; }

        /// <summary>
        /// Dependency type
        /// </summary>
        public int Type { get; set; }
    }
}
