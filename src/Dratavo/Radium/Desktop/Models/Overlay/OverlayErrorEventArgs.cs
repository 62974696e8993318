/*
 * Carries an overlay error message as event data; Json.NET serialization omits Error entirely when
 * it is null.
 */
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Overlay
{
	public class OverlayErrorEventArgs : EventArgs, IDesktopAdapterModel
	{
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public string Error
		{
			get;
			private set;
		}

		public OverlayErrorEventArgs( string error )
		{
			this.Error = error;
		}
	}
}
