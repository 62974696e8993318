using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Adapters
{
	public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
	{
	}
}
