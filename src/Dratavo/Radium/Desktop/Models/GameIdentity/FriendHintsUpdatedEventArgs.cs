using Dratavo.Radium.Desktop.Framework;
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Desktop.Models.GameIdentity
{
	/// <summary>
	/// Event Args for the updated friend hints.
	/// </summary>
	public class FriendHintsUpdatedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Properties
		/// <summary>
		/// The source hint, what this list of friends is for.
		/// </summary>
		public GameIdentityInfo SourceGameIdentity { get; set; }
		
		/// <summary>
		/// The hints.
		/// </summary>
		public List<GameIdentityInfo> FriendIdentities { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Main constructor.
		/// </summary>
		/// <param name="sourceGameIdentity">The source game identity.</param>
		/// <param name="friendIdentities">The friends at that location.</param>
		public FriendHintsUpdatedEventArgs( GameIdentityInfo sourceGameIdentity, List<GameIdentityInfo> friendIdentities )
		{
			// The list is stored by reference, not copied, so later changes to it by the caller
			// show through this event; both values may be null and can be replaced through the
			// public setters.
			SourceGameIdentity = sourceGameIdentity;
			FriendIdentities = friendIdentities;
		}
		#endregion
	}
}
