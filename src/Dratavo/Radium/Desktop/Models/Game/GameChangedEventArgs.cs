using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Overlay;
using System;

namespace Dratavo.Radium.Desktop.Models.Game
{
	/// <summary>
	/// Main gameChanged event args.
	/// </summary>
	public class GameChangedEventArgs : EventArgs, IDesktopAdapterModel
	{
		#region OutboundProperties
		/// <summary>
		/// The game ID that has changed.
		/// </summary>
		public int GameID { get; private set; }
		
		/// <summary>
		/// The state of the game.
		/// </summary>
		public GameStates GameState { get; private set; }
		#endregion
		
		#region Constructors
		/// <summary>
		/// Main constructor.
		/// </summary>
		/// <param name="gameID">The game that was started.</param>
		/// <param name="states">The state the game is in.</param>
		public GameChangedEventArgs(int gameID, GameStates states)
		{
			// Both values are fixed here and read-only afterwards, so one event always reports one
			// game together with the state it held when raised.
			GameID = gameID;
			GameState = states;
		}
		#endregion
	}
}
