/*
 * Read-only display details of a project: its name, thumbnail URL and author name.
 */
namespace Dratavo.Plugin.API.Requests.Mods
{
    public interface IProjectExtraInfo
    {
        string Name { get; }
        string ThumbnailUrl { get; }
        string AuthorName { get; }
    }
}
