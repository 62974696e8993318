/*
 * Event data reporting that the game instance with the given Guid started scanning (IsScanning
 * true) or stopped (false).
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class GameInstanceIsScanningChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		public Guid GameInstanceID { get; private set; }

		public bool IsScanning { get; private set; }

		public GameInstanceIsScanningChangedEventArgs(Guid gameInstanceID, bool isScanning)
		{
			this.GameInstanceID = gameInstanceID;
			this.IsScanning = isScanning;
		}
	}
}
