using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Command;

namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// Desktop adapter that surfaces commands from remote sources and handles the upsell completion
	/// trigger.
	/// </summary>
	public interface ICommandAdapter : IDesktopAdapter
	{
		#region events

		/// <remarks>
		/// Raised when a command is received from a compatible remote source.
		/// </remarks>
		event EventHandler<CommandReceivedEventArgs> CommandReceived;
		#endregion

		#region functions

		/// <remarks>
		/// Performs necessary functionality when triggered by a user.
		/// </remarks>
		void TwitchUpsellComplete();
		#endregion
	}
}
