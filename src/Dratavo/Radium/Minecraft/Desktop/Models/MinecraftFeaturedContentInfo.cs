/*
 * Holds featured content as arrays of news, display-index and navigation items plus an image and
 * an icon URL, all set only by the constructor because every setter is private.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Minecraft.Models;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	public class MinecraftFeaturedContentInfo : IDesktopAdapterModel
	{
		/// <summary>
		/// Newtonsoft.Json leaves a null property out of the serialized object instead of writing
		/// null; each property below uses the same setting.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MinecraftFeatureNewsItem[] NewsItems { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public FeaturedDisplayIndexItem[] DisplayIndexes { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MinecraftFeatureNavigationItem[] NavigationItems { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ImageUrl { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string IconUrl { get; private set; }

		/// <summary>
		/// Arguments are stored as given, with no null checks and no copies of the arrays.
		/// </summary>
		public MinecraftFeaturedContentInfo(MinecraftFeatureNewsItem[] newsItems, FeaturedDisplayIndexItem[] displayIndexes, MinecraftFeatureNavigationItem[] navigationItems, string imageUrl, string iconUrl)
		{
			NewsItems = newsItems;
			DisplayIndexes = displayIndexes;
			NavigationItems = navigationItems;
			ImageUrl = imageUrl;
			IconUrl = iconUrl;
		}
	}
}
