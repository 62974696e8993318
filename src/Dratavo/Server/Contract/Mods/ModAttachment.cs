/*
 * Describes an attachment such as the one Mod.Logo points to: an id, a mod id, title, description
 * and two URLs.
 */
using Dratavo.Server.Contract.Mods;
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods {
	public class ModAttachment {
		[JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }
		
		[JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Description { get; set; }
		
		/// <summary>
		/// Stays 0 when absent; Mod.Empty's logo is a bare new ModAttachment, so its ids are 0 and
		/// its strings null.
		/// </summary>
		[JsonProperty("modId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int ModId { get; set; }
		
		[JsonProperty("thumbnailUrl", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string ThumbnailUrl { get; set; }
		
		[JsonProperty("title", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }
		
		[JsonProperty("url", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Url { get; set; }
	}
}
