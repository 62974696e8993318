/*
 * Event data pairing a drive name with an error description. The constructor stores both strings,
 * and other classes can only read them.
 */
using System;

using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class ErrorScanningDriveEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region Properties

		private string driveNameBackingField;
		public string DriveName
		{
			get { return driveNameBackingField; }
			private set { driveNameBackingField = value; }
		}

		private string errorDescriptionBackingField;
		public string ErrorDescription
		{
			get { return errorDescriptionBackingField; }
			private set { errorDescriptionBackingField = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Neither string is checked, so a null or empty value is kept as given.
		/// </summary>
		public ErrorScanningDriveEventArgs (string driveName, string errorDescription)
		{
			DriveName = driveName;
			ErrorDescription = errorDescription;
		}

		#endregion
	}
}
