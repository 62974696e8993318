/*
 * Read-only contract for a mod list entry: name, primary author, file name and enabled state.
 */
using Dratavo.Radium.Minecraft.DesktopService.Models;

namespace Dratavo.Radium.Minecraft.DesktopService.Interfaces
{
	public interface IModlistItem
	{
		string Name { get; }

		string PrimaryAuthor { get; }

		string FileName { get; }

		bool IsEnabled { get; }

	}
}
