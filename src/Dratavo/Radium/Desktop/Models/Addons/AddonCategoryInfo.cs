/*
 * Copies a Category into a serializable model and, while constructing it, derives ThumbnailUrl
 * from AvatarUrl.
 */
using System;
using System.Linq;

using Dratavo.AddOns;
using Dratavo.Radium.Desktop.Framework;

using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class AddonCategoryInfo : IDesktopAdapterModel
	{
		#region Properties

		[JsonProperty]
		public Int32 ID { get; private set; }

		[JsonProperty]
		public String Name { get; private set; }

		[JsonProperty]
		public String AvatarUrl { get; private set; }

		[JsonProperty]
		public Int32? ParentID { get; private set; }

		[JsonProperty]
		public String ThumbnailUrl { get; set; }

		#endregion

		#region Constructors

		public AddonCategoryInfo (Category category)
		{
			ID = category.Id;
			Name = category.Name;
			AvatarUrl = category.AvatarUrl;
			ParentID = category.ParentId;
			// Must come after the AvatarUrl assignment, because the thumbnail address is built
			// from it.
			ThumbnailUrl = GetThumbnailUrl ();
		}

		#endregion

		#region Methods

		private String GetThumbnailUrl ()
		{
			// A null, empty or blank avatar address is returned as it is.
			if (String.IsNullOrWhiteSpace (AvatarUrl))
			{
				return AvatarUrl;
			}

			Char separator = '/';
			var url = AvatarUrl.Split (separator).ToList ();
			url.Insert (4, "128x128");
			url.Insert (url.Count - 1, "thumbnails");
			url.Insert (url.Count - 1, "thumbnails");
			return String.Join (separator.ToString (), url.ToArray ());
		}

		#endregion
	}
}
