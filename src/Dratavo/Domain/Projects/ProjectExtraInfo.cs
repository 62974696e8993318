/*
 * Mutable holder implementing the read-only project info contract; unassigned properties stay
 * null.
 */
namespace Dratavo.Domain.Projects
{
    public class ProjectExtraInfo : IProjectExtraInfo
    {
        public string Name { get; set; }
        public string ThumbnailUrl { get; set; }
        public string AuthorName { get; set; }
    }
}
