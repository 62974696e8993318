/*
 * Declares a desktop adapter that loads and saves all of its data as a single string.
 */
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IStorageAdapter : IDesktopAdapter
	{
		string Load();
		void Save(string data);

	}
}
