/*
 * Pairs the reason for a settings change with the settings snapshot it produced, so handlers
 * receive both in one event argument.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Event arguments for a Minecraft settings change operation.
	/// </summary>
	public class MinecraftSettingsChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Properties

		public MinecraftSettingsChangedReason Reason { get; private set; }

		public MinecraftSettingsInfo Settings { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// The settings object is stored as the same reference the caller passed, with no copy
		/// made.
		/// </summary>
		public MinecraftSettingsChangedEventArgs(MinecraftSettingsChangedReason reason, MinecraftSettingsInfo settings)
		{
			this.Reason = reason;
			this.Settings = settings;
		}

		#endregion Constructors
	}
}
