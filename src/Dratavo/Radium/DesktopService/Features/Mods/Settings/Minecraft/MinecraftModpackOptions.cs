/*
 * Plain holder for a Minecraft modpack's game options: on/off toggles, display and mouse values, a
 * volume level per sound category, and the sneak and sprint key bindings as strings. It has no
 * logic; every value is a public auto-property.
 */
using System;

namespace Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft
{
	public class MinecraftModpackOptions
	{
		public Boolean AutoJump { get; set; }

		public Boolean Fullscreen { get; set; }

		public Boolean BobView { get; set; }

		/// <summary>
		/// Values are stored as given, with no range checks or clamping anywhere in this class.
		/// </summary>
		public Double MouseSensitivity { get; set; }

		public Double Gamma { get; set; }

		public Int32 RenderDistance { get; set; }

		public Int32 FOV { get; set; }

		public Int32 GuiScale { get; set; }

		public Double MasterVolume { get; set; }

		public Double MusicVolume { get; set; }

		public Double JukeboxVolume { get; set; }

		public Double WeatherVolume { get; set; }

		public Double BlockVolume { get; set; }
		
		public Double HostileVolume { get; set; }
		
		public Double NeutralVolume { get; set; }
		
		public Double PlayerVolume { get; set; }
		
		public Double AmbientVolume { get; set; }
		
		public Double VoiceVolume { get; set; }

		/// <summary>
		/// Key bindings are free-form strings with no format enforced here.
		/// </summary>
		public String SneakKeyBind { get; set; }

		public String SprintKeyBind { get; set; }
	}
}
