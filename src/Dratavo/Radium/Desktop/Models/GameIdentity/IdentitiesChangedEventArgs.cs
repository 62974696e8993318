using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.GameIdentity
{
	/// <summary>
	/// Event args for identities updated.
	/// </summary>
	public class IdentitiesChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region OutboundProperties
		/// <summary>
		/// The system needs to know why the event is taking place, for caching, etc. client side.
		/// </summary>
		public IdentitiesChangedReason Reason { get; private set; }
		
		/// <summary>
		/// The identities that have beeen added or updated in the system. (Duplicates are possible)
		/// </summary>
		public GameIdentityInfo[] AddedOrUpdatedIdentities { get; set; }
		#endregion
		
		#region Constructors
		/// <summary>
		/// Main constructor.
		/// </summary>
		/// <param name="reason">The reason these identities are coming.</param>
		/// <param name="addedOrUpdatedIdentities">The full list of game identities that have been updated or added.</param>
		public IdentitiesChangedEventArgs(IdentitiesChangedReason reason, GameIdentityInfo[] addedOrUpdatedIdentities)
		{
			// Reason is read-only after construction, but the array is stored by reference and its
			// property has a public setter, so handlers can replace or change it; entries may
			// repeat.
			Reason = reason;
			AddedOrUpdatedIdentities = addedOrUpdatedIdentities;
		}
		#endregion
	}
}
