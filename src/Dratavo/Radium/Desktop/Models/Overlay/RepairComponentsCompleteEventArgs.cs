/*
 * Event data for the end of a components repair; IsSuccess can only be set by the constructor,
 * from its success argument.
 */
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Overlay
{
	public class RepairComponentsCompleteEventArgs : EventArgs, IDesktopAdapterModel
	{
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public bool IsSuccess
		{
			get;
			private set;
		}

		public RepairComponentsCompleteEventArgs( bool success )
		{
			this.IsSuccess = success;
		}
	}
}
