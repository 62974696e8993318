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
        FilePaths,

        /// <summary>
        /// Opens the package as a zip archive.
        /// </summary>
        ZipArchvie,

        /// <summary>
        /// Reads the package file's own format (Sims 4 .package).
        /// </summary>
        PackageFile
    }
}
