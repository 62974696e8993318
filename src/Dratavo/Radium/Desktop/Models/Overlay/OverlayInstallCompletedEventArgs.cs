using Dratavo.Radium.Desktop.Framework;

using Newtonsoft.Json;

using System;

namespace Dratavo.Radium.Desktop.Models.Overlay
{
	/// <summary>
	/// Arguments for the overlay first-time setup completing.
	/// </summary>
	public class OverlayInstallCompletedEventArgs : EventArgs, IDesktopAdapterModel
	{
		/// <summary>
		/// Unlike the other event args this setter is public, so handlers can change the result
		/// after the event is raised.
		/// </summary>
		public bool WasSuccessful { get; set; }

		public OverlayInstallCompletedEventArgs( bool wasSuccessful )
		{
			this.WasSuccessful = wasSuccessful;
		}
	}
}
