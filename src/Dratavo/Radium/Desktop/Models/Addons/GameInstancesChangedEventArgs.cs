/*
 * Event data describing a change to the set of game instances. It carries the reason, snapshots of
 * instances that were added or updated, the Guids of removed instances, and optional addon update
 * counts.
 */
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class GameInstancesChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		public GameInstancesChangedReason Reason { get; private set; }

		public GameInstanceInfo[] AddedOrUpdatedInstances { get; private set; }

		public Guid[] RemovedInstanceGuids { get; private set; }

		/// <summary>
		/// Left out of the JSON when null, which is the constructor's default, so callers that pass
		/// no counts send no such field.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public AddonUpdateCountInfo[] AddonUpdateCounts { get; set; }

		/// <summary>
		/// The arrays are stored by reference, not copied, so a caller that changes them afterwards
		/// changes this event's data.
		/// </summary>
		public GameInstancesChangedEventArgs(GameInstancesChangedReason reason, GameInstanceInfo[] addedOrUpdatedInstances, Guid[] removedInstanceGuids, AddonUpdateCountInfo[] addonUpdateCounts = null)
		{
			this.Reason = reason;
			this.AddedOrUpdatedInstances = addedOrUpdatedInstances;
			this.RemovedInstanceGuids = removedInstanceGuids;
			this.AddonUpdateCounts = addonUpdateCounts;
		}
	}
}
