/*
 * One entry of the feature images JSON, read from its "title" and "url" keys.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models
{
	public class MinecraftFeatureImageItem
	{
		[JsonProperty(PropertyName = "title")]
		public string Title { get; set; }
		[JsonProperty(PropertyName = "url")]
		public string Url { get; set; }
	}
}
