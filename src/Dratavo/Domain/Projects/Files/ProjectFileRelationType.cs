namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// Describes the type of relationship a project file has with another project file.
    /// </summary>
    public enum ProjectFileRelationType
    {
        /// <summary>
        /// The numbers come from the service and must not change.
        /// </summary>
        EmbeddedLibrary = 1,
        OptionalDependency = 2,
        RequiredDependency = 3,
        Tool = 4,
        Incompatible = 5,
        Include = 6
    }
}
