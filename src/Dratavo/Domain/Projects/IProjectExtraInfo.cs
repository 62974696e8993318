/*
 * Read-only view of a project's name, thumbnail URL and author name.
 */
namespace Dratavo.Domain.Projects
{
    public interface IProjectExtraInfo
    {
        string Name { get; }
        string ThumbnailUrl { get; }
        string AuthorName { get; }
    }
}
