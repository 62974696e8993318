/*
 * Carries the outcome of a finished instance install task to event handlers: the completion
 * reason, a message, the affected instance and an error reason. All properties have public
 * setters, so any handler can change them after construction.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.InstallManagement;
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Event arguments for a <see cref="MinecraftInstanceInstallManager"/> task completing operation.
	/// </summary>
	public class MinecraftInstanceTaskCompletedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Properties

		public InstallTaskCompletionReason Reason { get; set; }

		public string Message { get; set; }

        public MinecraftGameInstanceInfo MinecraftGameInstance { get; set; }

		public InstallTaskErrorReason ErrorReason { get; set; }

		#endregion Properties

		#region Constructors

        /// <summary>
        /// The error reason defaults to NONE, so a caller reporting a completion without an error
        /// can pass just the reason, message and instance.
        /// </summary>
        public MinecraftInstanceTaskCompletedEventArgs(InstallTaskCompletionReason reason, string message, MinecraftGameInstanceInfo instance, InstallTaskErrorReason errorReason = InstallTaskErrorReason.NONE)
		{
			this.Reason = reason;
			this.Message = message;
            this.MinecraftGameInstance = instance;
			this.ErrorReason = errorReason;
		}

		#endregion Constructors
	}
}
