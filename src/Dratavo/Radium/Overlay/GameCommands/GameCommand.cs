using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Radium.Overlay.GameCommands
{
	/// <summary>
	/// Data model representing a command that provides game data to overlays.
	/// </summary>
	public class GameCommand
	{
		private AutomatchData automatch;
		private bool shouldDisconnect;
		private string[] displayOrder;
		private GameStates gameState;
		private PlayerData player;
		private RectData groupFrame;
		private IDictionary<string, JToken> extra;
		/// <summary>
		/// Gets or sets game specific data.
		/// </summary>
		public AutomatchData Automatch
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.automatch;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.automatch = value;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the socket should be disconnected.
		/// </summary>
		public bool ShouldDisconnect
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.shouldDisconnect;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.shouldDisconnect = value;
			}
		}
		/// <summary>
		/// Gets or sets the names of each player's team.
		/// </summary>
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
		/// Gets or sets the specific state where in the flow of the game that the player is currently in.
		/// Please see the <see cref="T:Dratavo.Radium.Overlay.GameCommands.GameStates" /> enum for a list of known values.
		/// </summary>
		public GameStates GameState
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.gameState;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.gameState = value;
			}
		}
		/// <summary>
		/// Gets or sets the current player data.
		/// </summary>
		public PlayerData Player
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.player;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.player = value;
			}
		}
		/// <summary>
		/// Gets or sets the window frame (in absolute screen coordinates) of the group that created this command.
		/// This may be ignored by the overlay if it's not relevant.
		/// </summary>
		public RectData GroupFrame
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.groupFrame;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.groupFrame = value;
			}
		}
		/// <summary>
		/// Gets or sets any other values defined in the command.
		/// </summary>
		[JsonExtensionData]
		public IDictionary<string, JToken> Extra
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.extra;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.extra = value;
			}
		}
		/// <summary>
		/// Performs post initialization actions on this instance after being deserialized.
		/// </summary>
		/// <param name="context">
		/// Streaming context.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// Without Automatch there is no legacy data, and the top-level values stay as they
			// were deserialized.
			if (this.Automatch == null)
			{
				return;
			}
			// An explicitly sent Player always wins; the lookup happens only when all three parts
			// are present, and a key that is not found leaves Player null.
			if (this.Player == null && this.Automatch.Players != null && this.Automatch.CurrentPlayer != null)
			{
				PlayerData player;
				if (this.Automatch.Players.TryGetValue(this.Automatch.CurrentPlayer, out player))
				{
					this.Player = player;
				}
			}
			// An empty array counts as missing, so a legacy DisplayOrder replaces it. The array is
			// shared with Automatch, not copied.
			if (this.DisplayOrder == null || this.DisplayOrder.Length == 0)
			{
				if (this.Automatch.DisplayOrder != null)
				{
					this.DisplayOrder = this.Automatch.DisplayOrder;
				}
			}
		}
	}
}
