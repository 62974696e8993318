namespace FenlaLia.Contract.Project
{
    /// <summary>
    /// Whether the file is a full release, a beta or an alpha
    /// </summary>
    public enum ProjectFileReleaseType
    {
        /// <summary>
        /// Type is not defined
        /// </summary>
        None = 0,

        /// <summary>
        /// File is a full release
        /// </summary>
        Release = 1,

        /// <summary>
        /// File is a beta release
        /// </summary>
        Beta = 2,

        /// <summary>
        /// File is an alpha release
        /// </summary>
        Alpha = 3
    }
}
