/*
 * Event data telling handlers whether a launch is a migration launch and which command string came
 * with it.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	public class V5MigrationLaunchEventArgs : EventArgs, IDesktopAdapterModel
	{
		public bool IsMigrationLaunch { get; set; }

		public string MigrationCommand { get; set; }

		/// <summary>
		/// Both arguments are stored unchecked, so MigrationCommand can be null or empty.
		/// </summary>
		public V5MigrationLaunchEventArgs(bool isMigrationLaunch, string command)
		{
			IsMigrationLaunch = isMigrationLaunch;
			MigrationCommand = command;
		}
	}
}
