namespace Dratavo.Domain.Projects
{
    /// <summary>
    /// Describes the source of a project.
    /// </summary>
    public enum ProjectSourceType
    {
        /// <summary>
        /// Retrieved from the configured Dratavo service.
        /// </summary>
        LandeZo = 0,

        /// <summary>
        /// Added locally, not sourced from a remote location.
        /// </summary>
        Local
    }
}
