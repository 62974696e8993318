using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Radium.Overlay.GameCommands
{
	/// <summary>
	/// Data model representing a player's information in a game.
	/// </summary>
	public class PlayerData
	{
		private string displayName;
		private string avatarURL;
		private string profileURL;
		private string characterName;
		private IDictionary<string, JToken> extra;
		/// <summary>
		/// Gets or sets the player's display name.
		/// </summary>
		public string DisplayName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.displayName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.displayName = value;
			}
		}
		/// <summary>
		/// Gets or sets the player's avatar's thumbnail URL.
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
		/// Gets or sets the player's profile URL.
		/// </summary>
		public string ProfileURL
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.profileURL;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.profileURL = value;
			}
		}
		/// <summary>
		/// Gets or sets the name of the player character.
		/// </summary>
		public string CharacterName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.characterName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.characterName = value;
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
	}
}
