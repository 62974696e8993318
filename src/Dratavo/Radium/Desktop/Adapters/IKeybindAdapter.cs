/*
 * Declares a desktop adapter that raises key bound, key down and key up events. Callers switch
 * listening on or off and hand it the full set of keybinds as one array.
 */
using System;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Keybind;
namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IKeybindAdapter : IDesktopAdapter
	{
		event EventHandler<KeyBoundEventArgs> KeyBound;
		event EventHandler<KeyDownEventArgs> KeyDown;
		event EventHandler<KeyUpEventArgs> KeyUp;

		void ListenForKeybind(bool startListening);
		void UpdateListener(LagunaKeybind[] keybinds);
	}
}
