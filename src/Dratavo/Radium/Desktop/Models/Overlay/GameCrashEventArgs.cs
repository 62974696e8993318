using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Overlay
{
	/// <summary>
	/// Arguments for the game crashing.
	/// </summary>
	public class GameCrashEventArgs : EventArgs, IDesktopAdapterModel
	{
		/// <summary>
		/// Neither value type can be null, so both fields are always written.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public int GameID
		{
			get;
			private set;
		}

		/// <summary>
		/// The ID of the game crash.
		/// </summary>
		[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
		public Guid CrashID
		{
			// Guid.Empty would be serialised as-is; the constructor does not reject it.
			get;
			private set;
		}

		public GameCrashEventArgs( int gameID, Guid crashID )
		{
			this.GameID = gameID;
			this.CrashID = crashID;
		}
	}
}
