/*
 * Event data carrying one AddonSettings object, kept as given, with a setter only this class can
 * use.
 */
using System;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class MigrateAddonSettingsEventArgs : EventArgs, IDesktopAdapterModel
	{
		public AddonSettings Settings { get; private set; }

		public MigrateAddonSettingsEventArgs (AddonSettings settings)
		{
			this.Settings = settings;
		}
	}
}
