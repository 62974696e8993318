/*
 * Event data holding one flag that reports the install queue's new availability, fixed at
 * construction.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class InstallQueueIsAvailableChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		public bool IsAvailable { get; private set; }

		public InstallQueueIsAvailableChangedEventArgs(bool isAvailable)
		{
			this.IsAvailable = isAvailable;
		}
	}
}
