using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Keybind
{
	/// <summary>
	/// Main event args to acategorize a KeyUp event.
	/// </summary>
	public class KeyUpEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Outbound properties
		/// <summary>
		/// The keybind ID that has been triggered.
		/// </summary>
		public int KeybindID { get; private set; }
		#endregion
		
		/// <summary>
		/// Main constructor.
		/// </summary>
		/// <param name="keybindId">The ID fo the keybind that was activated.</param>
		public KeyUpEventArgs(int keybindId)
		{
			// The ID is fixed at construction and cannot be changed by handlers, so every
			// subscriber sees the same release for one keybind.
			KeybindID = keybindId;
		}
	}
}
