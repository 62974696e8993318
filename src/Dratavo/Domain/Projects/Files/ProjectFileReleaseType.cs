namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// Describes the phase a mod file is considered stable and can be configured for release.
    /// </summary>
    /// <remarks>Represents a Sabre Project File Release Phase Enumeration.</remarks>
    public enum ProjectFileReleaseType
    {
        /// <summary>
        /// None is zero; higher numbers mean a less stable phase.
        /// </summary>
        None = 0,
        Release = 1,
        Beta = 2,
        Alpha = 3
    }
}
