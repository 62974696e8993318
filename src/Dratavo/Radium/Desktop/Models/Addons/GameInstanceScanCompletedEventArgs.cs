/*
 * Event data for a finished scan of one game instance. It carries a reason, the instance's Guid, a
 * section number and an array of addon instances. The constructor sets all of them once, and other
 * classes can only read them.
 */
using System;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Models;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class GameInstanceScanCompletedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Properties

		private GameInstanceScanCompletedReason reasonBackingField;
		public GameInstanceScanCompletedReason Reason
		{
			get { return reasonBackingField; }
			private set { reasonBackingField = value; }
		}

		private Guid gameInstanceIDBackingField;
		public Guid GameInstanceID
		{
			get { return gameInstanceIDBackingField; }
			private set { gameInstanceIDBackingField = value; }
		}

		private Int32 sectionIDBackingField;
		public Int32 SectionID
		{
			get { return sectionIDBackingField; }
			private set { sectionIDBackingField = value; }
		}

		private AddonInstanceInfo[] addonInstancesBackingField;
		public AddonInstanceInfo[] AddonInstances
		{
			get { return addonInstancesBackingField; }
			private set { addonInstancesBackingField = value; }
		}

		#endregion

		#region Constructors

		public GameInstanceScanCompletedEventArgs (GameInstanceScanCompletedReason reason, Guid gameInstanceID, Int32 sectionID, AddonInstanceInfo[] addonInstances)
		{
			Reason = reason;
			GameInstanceID = gameInstanceID;
			SectionID = sectionID;
			// A null array is replaced by an empty one, so AddonInstances is never null and
			// handlers can loop over it without a check. A non-null array is kept by reference.
			AddonInstances = addonInstances ?? new AddonInstanceInfo[0];
		}

		#endregion
	}
}
