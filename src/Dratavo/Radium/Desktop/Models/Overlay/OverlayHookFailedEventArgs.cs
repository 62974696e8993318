/*
 * Event data naming the game whose overlay hook failed; the ID is set once by the constructor,
 * since its setter is private.
 */
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Overlay
{
	public class OverlayHookFailedEventArgs : EventArgs, IDesktopAdapterModel
	{
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public int GameID
		{
			get;
			private set;
		}

		public OverlayHookFailedEventArgs( int gameID )
		{
			this.GameID = gameID;
		}
	}
}
