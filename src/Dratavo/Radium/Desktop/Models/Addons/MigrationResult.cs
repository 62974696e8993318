/*
 * Result of a migration, made of a status and an optional message. Both stay writable after
 * construction.
 */
using System;

using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class MigrationResult : IDesktopAdapterModel
	{
		#region Properties

		private MigrationStatus statusBackingField;
		public MigrationStatus Status
		{
			get { return statusBackingField; }
			set { statusBackingField = value; }
		}

		private String statusMessageBackingField;
		public String StatusMessage
		{
			get { return statusMessageBackingField; }
			set { statusMessageBackingField = value; }
		}

		/// <summary>
		/// Worked out on each read, so it follows later changes to Status. Every status other than
		/// Success gives false.
		/// </summary>
		public Boolean IsSuccess
		{
			get { return this.Status == MigrationStatus.Success; }
		}

		#endregion

		#region Constructors

		public MigrationResult (MigrationStatus status, String statusMessage = null)
		{
			Status = status;
			StatusMessage = statusMessage;
		}

		#endregion
	}
}
