/*
 * Empty model type with no data beyond implementing IDesktopAdapterModel.
 */
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class AddonPackFileInfo : IDesktopAdapterModel
	{
		public AddonPackFileInfo()
		{
		}
	}
}
