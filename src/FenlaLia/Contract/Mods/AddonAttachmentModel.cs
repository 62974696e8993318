using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods
{
    /// <summary>
    /// Attachment description. Only Url is always written; the other properties are dropped from
    /// the JSON when null, though IsDefault, being a bool, is never null and is always written.
    /// </summary>
    public class AddonAttachmentModel
    {
        /// <summary>The description of the attachment</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; private set; }
        /// <summary>Is the attachment the default</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsDefault { get; private set; }
        /// <summary>The thumbnail url for the attachment</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ThumbnailUrl { get; private set; }
        /// <summary>The title of the attachment</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; private set; }
        /// <summary>The full url of the attachment</summary>
        [JsonProperty]
        public string Url { get; private set; }

        /// <summary>
        /// Only url is required; leaving out the other arguments gives nulls and isDefault false.
        /// </summary>
        public AddonAttachmentModel(string url, string thumbnailUrl=null, string title=null, string description=null, bool isDefault=false)
        {
            Url = url;
            ThumbnailUrl = thumbnailUrl;
            Title = title;
            Description = description;
            IsDefault = isDefault;
        }
    }
}
