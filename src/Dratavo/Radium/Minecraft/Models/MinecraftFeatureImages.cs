/*
 * Root of the feature images JSON. Its "images" array fills Images, and MinecraftFeature reads
 * only the first entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models
{
	public class MinecraftFeatureImages
	{
		[JsonProperty(PropertyName = "images")]
		public List<MinecraftFeatureImageItem> Images { get; set; }
	}
}
