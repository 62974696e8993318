/*
 * One media attachment of a project: its id, title, description, image and thumbnail URLs and a
 * default flag. Mod.DefaultAttachment picks the first attachment whose IsDefault is true. All
 * values are fixed at construction.
 */
namespace Dratavo.Domain.Mods
{
    public class ModAttachment
    {
        private ModAttachment()
        {

        }

        public ModAttachment(int id, string description, bool isDefault, string thumbnailUrl, string title, string url)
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
