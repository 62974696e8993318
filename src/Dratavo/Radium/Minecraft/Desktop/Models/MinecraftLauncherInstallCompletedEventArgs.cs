/*
 * Carries the outcome of a finished launcher install task, a completion reason and a message, to
 * event handlers; both values are fixed at construction.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.InstallManagement;
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Event arguments for a <see cref="MinecraftLauncherInstallManager"/> task completing operation.
	/// </summary>
	public class MinecraftLauncherInstallCompletedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Properties

		public InstallTaskCompletionReason Reason { get; private set; }

		public string Message { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Both arguments are required and stored as given, with no defaults or checks.
		/// </summary>
		public MinecraftLauncherInstallCompletedEventArgs(InstallTaskCompletionReason reason, string message)
		{
			this.Reason = reason;
			this.Message = message;
		}

		#endregion Constructors
	}
}
