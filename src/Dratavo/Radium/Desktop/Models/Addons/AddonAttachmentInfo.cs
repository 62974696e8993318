/*
 * Holds one addon attachment as a record that cannot change after construction. The constructor
 * sets every value, the private setters keep them fixed, and the Json.NET attributes decide what
 * is written when it is serialized.
 */
using System;

using Dratavo.Radium.Desktop.Framework;

using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class AddonAttachmentInfo : IDesktopAdapterModel
	{
		#region Properties

		[JsonProperty (NullValueHandling = NullValueHandling.Ignore)]

		public String Description { get; private set; }

		/// <summary>
		/// A Boolean is never null, so this value is always written, false included.
		/// </summary>
		[JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
		public Boolean IsDefault { get; private set; }

		[JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
		public String ThumbnailUrl { get; private set; }

		[JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
		public String Title { get; private set; }

		/// <summary>
		/// Url has no null handling setting, so a null Url is still written, as null.
		/// </summary>
		[JsonProperty]
		public String Url { get; private set; }

		#endregion

		#region Constructors

		public AddonAttachmentInfo (String url, String thumbnailUrl = null, String title = null, String description = null, Boolean isDefault = false)
		{
			Url = url;
			ThumbnailUrl = thumbnailUrl;
			Title = title;
			Description = description;
			IsDefault = isDefault;
		}

		#endregion
	}
}
