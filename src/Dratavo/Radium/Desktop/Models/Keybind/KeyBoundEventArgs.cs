using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Keybind
{
	/// <summary>
	/// Event that fires when a global hotkey is detected during gameplay.
	/// </summary>
	public class KeyBoundEventArgs : EventArgs, IDesktopAdapterModel
	{
		/// <summary>
		/// The name of the key that fired.
		/// </summary>
		public string KeyName
		{
			// No JsonProperty attributes here, so serialisation uses the property names as they
			// stand.
			get;
			private set;
		}

		/// <summary>
		/// The SharpDX.DirectInput.Key code that fired.
		/// </summary>
		public int KeyCode
		{
			// Stored as a plain int, so no key enum type is needed here; a mouse bind reuses the
			// same field with IsMouse set.
			get;
			private set;
		}

		/// <summary>
		/// If true, the key bind was bound from a mouse event.
		/// </summary>
		public bool IsMouse
		{
			get;
			private set;
		}

		/// <summary>
		/// A bitmask of LagunaInputModifiers to indicate what modifier keys are currently pressed on the machine,
		/// during the keypress event.
		/// </summary>
		public LagunaInputModifier Mods
		{
			// Flags may be combined; a value of zero means no modifier was held.
			get;
			private set;
		}

		public KeyBoundEventArgs( string keyName, int keyCode, bool isMouse, LagunaInputModifier mods )
		{
			this.KeyName = keyName;
			this.KeyCode = keyCode;
			this.IsMouse = isMouse;
			this.Mods = mods;
		}
	}
}
