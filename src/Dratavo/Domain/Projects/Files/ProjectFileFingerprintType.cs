namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// Determines the type of module when calculating its file ID fingerprint.
    /// </summary>
    public enum ProjectFileFingerprintType
    {
        /// <summary>
        /// The complete mod package.
        /// </summary>
        Package = 1,

        /// <summary>
        /// A portion of a directory.
        /// </summary>
        Module = 2,

        /// <summary>
        /// The main directory of a mod's file(s).
        /// </summary>
        MainModule = 3,

        /// <summary>
        /// The entire file.
        /// </summary>
        File = 4,

        /// <summary>
        /// A referenced file.
        /// </summary>
        ReferencedFile = 5
    }
}
