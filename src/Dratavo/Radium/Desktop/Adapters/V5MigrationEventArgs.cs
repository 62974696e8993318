/*
 * Event data that hands a MigrationResult to handlers through its settable Result property.
 */
using Dratavo.Radium.Desktop.Models.Addons;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	public class V5MigrationEventArgs : EventArgs
	{
		public MigrationResult Result { get; set; }
	}
}
