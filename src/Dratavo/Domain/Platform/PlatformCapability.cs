namespace Dratavo.Domain.Platform
{
    /// <summary>
    /// A capability that varies its availability by platform.
    /// </summary>
    public enum PlatformCapability
    {
        /// <summary>
        /// Applying changes to files in bulk with a Delta Diff patch file.
        /// </summary>
        FileDeltaDiff
    }
}
