/*
 * Maps one gallery entry of a mod to its JSON keys: id, URLs, dates, title, description, display
 * index, featured flag and item type. Mod.GalleryItems holds a sequence of these, and Mod.Empty
 * starts it as an empty list.
 */
using Dratavo.Server.Contract.Mods;
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods {
	public class GalleryItem {
		[JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }
		
		[JsonProperty("url", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Url { get; set; }
		
		/// <summary>
		/// Both dates stay raw strings; nothing here parses them, so any ordering or comparison has
		/// to parse them first.
		/// </summary>
		[JsonProperty("dateCreated", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string DateCreated { get; set; }
		
		[JsonProperty("dateModified", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string DateModified { get; set; }
		
		/// <summary>
		/// A missing key leaves 0, which cannot be told apart from an explicit first position.
		/// </summary>
		[JsonProperty("displayIndex", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int DisplayIndex { get; set; }
		
		[JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Description { get; set; }

		[JsonProperty("isFeatured", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool IsFeatured { get; set; }
		
		/// <summary>
		/// Newtonsoft.Json converts the JSON value into the ProjectGalleryItemType enum; an absent
		/// key keeps the enum's default value.
		/// </summary>
		[JsonProperty("type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ProjectGalleryItemType Type { get; set; }
		
		[JsonProperty("title", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }
		
		[JsonProperty("thumbnailUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string ThumbnailUrl { get; set; }
	}
}
