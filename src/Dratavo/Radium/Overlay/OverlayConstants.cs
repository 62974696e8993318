namespace Dratavo.Radium.Overlay {
    /// <summary>
    /// This static class instantiates overlay constants.
    /// </summary>
    public static class OverlayConstants {
        /// <summary>
        /// These are compile-time constants, so callers embed their values; a change needs
        /// dependent assemblies rebuilt.
        /// </summary>
        public const bool EnableCoherent = true;
        public const bool InterceptKeyboard = false;
        public const bool AttemptEx = false;

        public const string CoherentLicenseKey = "YOUR_COHERENT_LICENSE_KEY";
    }
}
