using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.GameIdentity;

namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// <see cref="IDesktopAdapter"/> interface for interacting with identities.
	/// </summary>
	public interface IGameIdentityAdapter : IDesktopAdapter
	{
		#region events

		/// <summary>
		/// Raised when the identities have changed.
		/// </summary>
		event EventHandler<IdentitiesChangedEventArgs> IdentitiesChanged;

		/// <remarks>
		/// Occurs when some information was updated relating to which friends are playing what.
		/// </remarks>
		event EventHandler<FriendHintsUpdatedEventArgs> FriendHintsUpdated;
		#endregion
	}
}
