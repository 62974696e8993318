using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Settings;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// Sign-in state and token renewal between the front end and the host.
	/// </summary>
	public interface ISessionAdapter : IDesktopAdapter
	{
		void Login(int userID, string sessionID, string username, string emailAddress, string token, bool isPremium, bool isSubscribed, int subscriptionToken);
		void Logout();
		/// <summary>
		/// Returns whether a renewal was started; RenewTokenCompleted reports how it ended.
		/// </summary>
		bool RenewToken();
		/// <summary>
		/// This event is triggered when the client needs a new token
		/// </summary>
		event EventHandler<EventArgs> RequestRenewToken;
		/// <summary>
		/// Called once a renewal started by RequestRenewToken has finished.
		/// </summary>
		void RenewTokenCompleted(bool success);

		void Disconnected();

		/// <summary>
		/// Has a setter, so callers can change the connection state directly.
		/// </summary>
		bool IsConnected
		{
			get;
			set;
		}

		void GoOffline();

		void Connect();
        
	}
}
