/*
 * Attachment of a project with id, description, thumbnail and full URLs, title and a default flag;
 * Project.DefaultAttachment picks the first one flagged IsDefault. Values are set by the
 * six-argument constructor, and the private parameterless one leaves them unset.
 */
namespace Dratavo.Domain.Projects
{
    public class ProjectAttachment
    {
        private ProjectAttachment()
        {
        }

        public ProjectAttachment(
            int id,
            string description,
            bool isDefault,
            string thumbnailUrl,
            string title,
            string url)
        {
            Id = id;
            Description = description;
            IsDefault = isDefault;
            ThumbnailUrl = thumbnailUrl;
            Title = title;
            Url = url;
        }

        public int Id { get; private set; }

        public string Description { get; private set; }

        public bool IsDefault { get; private set; }

        public string ThumbnailUrl { get; private set; }

        public string Title { get; private set; }

        public string Url { get; private set; }
    }
}
