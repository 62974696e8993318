using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Dratavo.Radium.Overlay.GameCommands
{
	/// <summary>
	/// Data model representing a command that provides game automatch data to overlays.
	/// </summary>
	public class AutomatchData
	{
		private string sessionID;
		private int playerCount;
		private string currentPlayer;
		private Dictionary<string, PlayerData> players;
		private string[] displayOrder;
		/// <summary>
		/// Gets or sets the ID of the current automatch session.
		/// </summary>
		public string SessionID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.sessionID;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.sessionID = value;
			}
		}
		/// <summary>
		/// Gets or sets the number of players that should appear in the match.
		/// </summary>
		public int PlayerCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.playerCount;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.playerCount = value;
			}
		}
		/// <summary>
		/// Gets or sets the unique identifier of the player that created this data model.
		/// </summary>
		[Obsolete]
		public string CurrentPlayer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.currentPlayer;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.currentPlayer = value;
			}
		}
		/// <summary>
		/// Gets or sets a dictionary containing players to be displayed in the match. The key is the player's
		/// unique identifier and the value is the player's model.
		/// </summary>
		[Obsolete]
		public Dictionary<string, PlayerData> Players
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.players;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.players = value;
			}
		}
		/// <summary>
		/// Gets or sets the names of each player's team.
		/// </summary>
		[Obsolete]
		public string[] DisplayOrder
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.displayOrder;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.displayOrder = value;
			}
		}
		/// <summary>
		/// Invoked when the <see cref="T:Dratavo.Radium.Overlay.GameCommands.AutomatchData" /> instance has been deserialized.
		/// </summary>
		/// <param name="context">
		/// Streaming context information.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// A missing or non-positive count is derived from Players; for example, a count of 0
			// with 4 players becomes 4.
			if (this.PlayerCount < 1 && this.Players != null)
			{
				this.PlayerCount = this.Players.Count;
			}
			// This guarantees PlayerCount is at least 1, even when Players is empty or absent.
			if (this.PlayerCount < 1)
			{
				this.PlayerCount = 1;
			}
		}
	}
}
