/*
 * Mutable holder for a project's name, thumbnail URL and author name.
 */
namespace Dratavo.Plugin.API.Requests.Mods
{
    public class ProjectExtraInfo : IProjectExtraInfo
    {
        public string Name { get; set; }

        public string ThumbnailUrl { get; set; }

        public string AuthorName { get; set; }
    }
}
