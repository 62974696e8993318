/*
 * Event data for an addon install. It identifies the addon by ID and the target by game ID and
 * game instance Guid. All four values are fixed at construction.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class RemoteAddonInstallEventArgs : EventArgs, IDesktopAdapterModel
	{
		public int AddonID { get; private set; }
		public int GameID { get; private set; }
		public Guid GameInstanceID { get; private set; }
		/// <summary>
		/// True when this install is one of several addons being installed, not a single one.
		/// </summary>
		public bool IsInstallingMultipleAddons { get; private set; }

		public RemoteAddonInstallEventArgs(int addonID, int gameID, Guid gameInstanceID, bool isInstallingMultipleAddons)
		{
			this.AddonID = addonID;
			this.GameID = gameID;
			this.GameInstanceID = gameInstanceID;
			this.IsInstallingMultipleAddons = isInstallingMultipleAddons;
		}
	}
}
