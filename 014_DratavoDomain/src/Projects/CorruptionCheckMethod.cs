namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Determines the corruption checking type performed when querying for installed files.
    /// </summary>
    public enum CorruptionCheckMethod
    {
        /// <summary>
        /// Uses the Dratavo file fingerprint.
        /// </summary>
        Modules = 0,

        /// <summary>
        /// Uses a file hash.
        /// </summary>
        FilePaths
    }
}
