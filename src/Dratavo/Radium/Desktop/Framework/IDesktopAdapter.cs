/*
 * Is the base contract that the interfaces in Dratavo.Radium.Desktop.Adapters extend. Its single
 * member, Initialize, takes no arguments and returns nothing.
 */
namespace Dratavo.Radium.Desktop.Framework
{
	public interface IDesktopAdapter
	{
		void Initialize();
	}
}
