/*
 * Bridges keybind handling to the InputManager singleton. ListenForKeybind toggles its learning
 * mode and UpdateListener hands it the active keybind array. The Raise methods publish bound, down
 * and up notifications as events. Initialize is empty.
 */
using System;
using Dratavo.Common.Base;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Keybind;
using Dratavo.Radium.Voice;

namespace Dratavo.Radium.Desktop.Adapters
{
	public class KeybindAdapter : IKeybindAdapter, IDesktopAdapter
	{
		public event EventHandler<KeyBoundEventArgs> KeyBound;

		public event EventHandler<KeyDownEventArgs> KeyDown;

		public event EventHandler<KeyUpEventArgs> KeyUp;

		public void Initialize()
		{
		}

		public void ListenForKeybind(bool startListening)
		{
			BaseSingleton<InputManager>.Instance.ToggleLearning(startListening);
		}

		public void UpdateListener(LagunaKeybind[] keybinds)
		{
			// The whole array is handed over in one assignment; no per-keybind add or remove is
			// done here.
			BaseSingleton<InputManager>.Instance.ActiveKeybinds = keybinds;
		}

		public void RaiseKeyBound(string keyName, int keyCode, bool isMouse, LagunaInputModifier mods)
		{
			EventHandler<KeyBoundEventArgs> keyBound = KeyBound;
			if (keyBound != null)
			{
				keyBound(this, new KeyBoundEventArgs(keyName, keyCode, isMouse, mods));
			}
		}

		public void RaiseKeyDown(int keybindId)
		{
			// Each Raise method copies its event to a local before the null check, so an
			// unsubscribe in between cannot null it. The keybind id is passed through unchanged.
			EventHandler<KeyDownEventArgs> keyDown = KeyDown;
			if (keyDown != null)
			{
				keyDown(this, new KeyDownEventArgs(keybindId));
			}
		}

		public void RaiseKeyUp(int keybindId)
		{
			EventHandler<KeyUpEventArgs> keyUp = KeyUp;
			if (keyUp != null)
			{
				keyUp(this, new KeyUpEventArgs(keybindId));
			}
		}
	}
}
