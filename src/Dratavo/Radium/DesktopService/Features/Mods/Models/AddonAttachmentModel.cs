/*
 * Serializable addon attachment with a required URL plus an optional thumbnail URL, title,
 * description and default flag. Because every setter is private, all values are fixed once by the
 * constructor.
 */
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.DesktopService.Features.Mods.Models {
    public class AddonAttachmentModel : IDesktopServiceModel {
        #region Props

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsDefault { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ThumbnailUrl { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; private set; }

        /// <summary>
        /// Unlike the other properties, this one has no NullValueHandling.Ignore, so a null URL is
        /// written out as null unless the serializer settings drop nulls.
        /// </summary>
        [JsonProperty] public string Url { get; private set; }

        #endregion


        #region .ctor

        /// <summary>
        /// Only url is required; the other arguments default to null or false.
        /// </summary>
        public AddonAttachmentModel(string url, string thumbnailUrl = null, string title = null,
                                    string description = null,
                                    bool isDefault = false) {
            Url = url;
            ThumbnailUrl = thumbnailUrl;
            Title = title;
            Description = description;
            IsDefault = isDefault;
        }

        #endregion
    }
}
