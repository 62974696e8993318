/*
 * Event data holding one flag that says whether the addon plugin is enabled, fixed at
 * construction.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class HasAddonPluginEnabledEventArgs : EventArgs, IDesktopAdapterModel
	{
		public bool IsEnabled { get; private set; }

		public HasAddonPluginEnabledEventArgs(bool isEnabled)
		{
			this.IsEnabled = isEnabled;
		}
	}
}
