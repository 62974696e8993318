using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Overlay.GameCommands
{
	/// <summary>
	/// Data model representing a command that provides friend list data to overlays.
	/// </summary>
	public class FriendsListCommand
	{
		private PlayerData player;
		private FriendsListCommand.Identity[] friends;
		/// <summary>
		/// Gets or sets the current logged in player.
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
		/// Get or set the friend identities.
		/// </summary>
		public FriendsListCommand.Identity[] Friends
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.friends;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.friends = value;
			}
		}
		/// <summary>
		/// Represents an identity containing basic friend information.
		/// </summary>
		public class Identity
		{
			private string username;
			private string avatarURL;
			private string region;
			private string note;
			/// <summary>
			/// Gets or sets the friend's username.
			/// </summary>
			public string Username
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.username;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.username = value;
				}
			}
			/// <summary>
			/// Gets or sets the friend's avatar URL.
			/// </summary>
			public string AvatarURL
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.avatarURL;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.avatarURL = value;
				}
			}
			/// <summary>
			/// Gets or sets the friend's region.
			/// </summary>
			public string Region
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.region;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.region = value;
				}
			}
			/// <summary>
			/// Gets or sets the friend's note, If he has any.
			/// </summary>
			public string Note
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.note;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.note = value;
				}
			}
		}
	}
}
