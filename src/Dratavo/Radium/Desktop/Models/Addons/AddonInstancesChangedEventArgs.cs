using System;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	/// <summary>
	/// Carries one batch of add-on changes for a single game instance, identified by
	/// GameInstanceID.
	/// </summary>
	public class AddonInstancesChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		/// <summary>
		/// Gets the reason for this notification
		/// </summary>
		public AddonInstancesChangedReason Reason { get; private set; }

		/// <summary>
		/// Gets the GameInstanceID that all the AddonRecords correspond to.
		/// </summary>
		public Guid GameInstanceID { get; private set; }

		/// <summary>
		/// Null if this message's reason is for AddonInstancesChangedReason.AddonIDsRemoved.
		/// Array of added or updated addon records that were affected.
		/// </summary>
		public AddonInstanceInfo[] AddedOrUpdatedAddonInstances { get; private set; }

		/// <summary>
		/// Null if this message's reason is for AddonInstancesChangedReason.AddonIDsUpdated.
		/// Array of addon IDs that were removed from this game instance.
		/// </summary>
		public int[] RemovedAddonIDs { get; private set; }

		/// <summary>
		/// Addon ids and the amount of updates they have available grouped by update type: latest/alternate
		/// </summary>
		public AddonUpdateCountInfo[] AddonUpdateCounts { get; set; }

		/// <summary>
		/// Arguments are stored as given with no validation; either array may be null depending on
		/// the reason, so handlers should check before reading.
		/// </summary>
		public AddonInstancesChangedEventArgs(AddonInstancesChangedReason reason, Guid gameInstanceID, AddonInstanceInfo[] addedOrUpdatedAddonInstances, int[] removedAddonIDs, AddonUpdateCountInfo[] addonUpdateCounts)
		{
			this.Reason = reason;
			this.GameInstanceID = gameInstanceID;
			this.AddedOrUpdatedAddonInstances = addedOrUpdatedAddonInstances;
			this.RemovedAddonIDs = removedAddonIDs;
			// AddonUpdateCounts has a public setter, so it can be replaced after construction,
			// unlike the other members.
			this.AddonUpdateCounts = addonUpdateCounts;
		}
	}
}
