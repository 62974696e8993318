/*
 * Groups three arrays of AddonInfo into one model. The constructor sets each array once, and other
 * classes can only read them.
 */
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class FeaturedAddonInfo : IDesktopAdapterModel
	{
		#region Properties

		private AddonInfo[] featuredAddonsBackingField;
		public AddonInfo[] FeaturedAddons
		{
			get { return featuredAddonsBackingField; }
			private set { featuredAddonsBackingField = value; }
		}

		private AddonInfo[] popularAddonsBackingField;
		public AddonInfo[] PopularAddons
		{
			get { return popularAddonsBackingField; }
			private set { popularAddonsBackingField = value; }
		}

		private AddonInfo[] recentlyUpdatedAddonsBackingField;
		public AddonInfo[] RecentlyUpdatedAddons
		{
			get { return recentlyUpdatedAddonsBackingField; }
			private set { recentlyUpdatedAddonsBackingField = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The arrays are stored by reference and not copied, so later changes the caller makes to
		/// their elements show through these properties. A null argument leaves that property null.
		/// </summary>
		public FeaturedAddonInfo (AddonInfo[] featuredAddons, AddonInfo[] popularAddons, AddonInfo[] recentlyUpdatedAddons)
		{
			FeaturedAddons = featuredAddons;
			PopularAddons = popularAddons;
			RecentlyUpdatedAddons = recentlyUpdatedAddons;
		}

		#endregion
	}
}
