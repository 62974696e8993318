using System;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Event arguments for an event driven method of tracking added, changed, and removed instances.
	/// </summary>
	/// <remarks>
	/// Multiple instances can be in a single event arg because they all have the same issuing reason.
	/// </remarks>
	public class MinecraftInstancesChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Properties

		/// <summary>
		/// Every instance in both arrays shares this single reason, so an event is raised per
		/// distinct reason.
		/// </summary>
		public MinecraftInstancesChangedReason Reason { get; private set; }

		public MinecraftGameInstanceInfo[] AddedOrUpdatedInstances { get; private set; }

		public Guid[] RemovedInstanceGuids { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Both arrays are stored as given with no null check or copy; a handler should expect
		/// either to be null or empty.
		/// </summary>
		public MinecraftInstancesChangedEventArgs(MinecraftInstancesChangedReason reason, MinecraftGameInstanceInfo[] addedOrUpdatedInstances, Guid[] removedInstanceGuids)
		{
			this.Reason = reason;
			this.AddedOrUpdatedInstances = addedOrUpdatedInstances;
			this.RemovedInstanceGuids = removedInstanceGuids;
		}

		#endregion Constructors
	}
}
