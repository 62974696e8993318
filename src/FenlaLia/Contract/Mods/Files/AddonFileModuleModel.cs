using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods.Files {
    /// <summary>
    /// Addon file module fingerprint info
    /// </summary>
    public class AddonFileModuleModel {
        /// <summary>
        /// Logical name for this module or the author
        /// </summary>
        public string Foldername { get; set; }

        /// <summary>
        /// Addon file fingerprint value
        /// </summary>
        public long Fingerprint { get; set; }

        /// <summary>
        /// Use fingerprint validated on the server
        /// </summary>
        public bool InvalidFingerprint { get; set; }
    }
}
