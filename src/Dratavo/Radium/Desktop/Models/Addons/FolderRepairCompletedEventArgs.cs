/*
 * Event data carrying only the Guid of the game instance whose folder repair completed, set once
 * by the constructor.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class FolderRepairCompletedEventArgs : EventArgs, IDesktopAdapterModel
	{
		public Guid GameInstanceID { get; private set; }

		public FolderRepairCompletedEventArgs(Guid instanceID)
		{
			this.GameInstanceID = instanceID;
		}
	}
}
