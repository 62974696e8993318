/*
 * Event data carrying a cancellation reason, which the constructor sets once and other classes can
 * only read.
 */
using System;

using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class CCIPInstallCancelledEventArgs : EventArgs, IDesktopAdapterModel
	{
		private CCIPInstallCancelledReason reasonBackingField;
		public CCIPInstallCancelledReason Reason
		{
			get { return reasonBackingField; }
			private set { reasonBackingField = value; }
		}

		public CCIPInstallCancelledEventArgs (CCIPInstallCancelledReason reason)
		{
			Reason = reason;
		}
	}
}
