/*
 * Turns a sequence of Category objects into an array of AddonCategoryInfo wrappers for one game
 * instance, built once in the constructor.
 */
using Dratavo.AddOns;
using Dratavo.Radium.Desktop.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class GameInstanceDetailInfo : IDesktopAdapterModel
	{
		public AddonCategoryInfo[] Categories { get; set; }

		public GameInstanceDetailInfo(IGameInstance gameInstance, IEnumerable<Category> categories)
		{
			// ToArray runs the projection immediately, so later changes to the source sequence are
			// not reflected, and a null categories argument throws.
			Categories = categories.Select(c => new AddonCategoryInfo(c)).ToArray();
		}
	}
}
