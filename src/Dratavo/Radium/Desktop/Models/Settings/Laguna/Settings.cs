/*
 * Groups the user's settings by area, each held in its own object that Json.NET maps to a fixed
 * JSON key, such as Ingame to inGame and General to general.
 */
using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	/// <summary>
	/// All the user's settings across different components
	/// </summary>
	public class Settings : IDesktopAdapterModel
	{
		/// <summary>
		/// Each of these properties stays null when its key is missing from the JSON being read, so
		/// code that reads them must allow for null.
		/// </summary>
		[JsonProperty( "inGame" )]
		public GlobalIngameSettings Ingame
		{
			get;
			set;
		}

		[JsonProperty( "general" )]
		public GeneralSettings General
		{
			get;
			set;
		}

		[JsonProperty( "voice" )]
		public VoiceSettings Voice
		{
			get;
			set;
		}

		[JsonProperty( "notifications" )]
		public NotificationSettings Notifications
		{
			get;
			set;
		}

		[JsonProperty( "friendSync" )]
		public FriendSyncSettings FriendSync
		{
			get;
			set;
		}

		[JsonProperty( "keybinds" )]
		public KeybindSettings Keybinds
		{
			get;
			set;
		}

		[JsonProperty( "minecraft" )]
		public MinecraftSettings Minecraft
		{
			get;
			set;
		}

		[JsonProperty( "privacy" )]
		public PrivacySettings Privacy
		{
			get;
			set;
		}

		[JsonProperty( "addons" )]
		public AddonSettings Addons
		{
			get;
			set;
		}
	}
}
