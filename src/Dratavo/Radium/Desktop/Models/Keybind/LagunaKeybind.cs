using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Keybind
{
	/// <summary>
	/// Represents a keybind that has been setup.
	/// </summary>
	public class LagunaKeybind : IDesktopAdapterModel
	{

		#region Bound Properties
		/// <summary>
		/// The unique Keybind ID.
		/// </summary>
		[JsonProperty("keybindID")]
		public int KeybindID { get; set; }
		
		/// <summary>
		/// The input.
		/// </summary>
		[JsonProperty("binding")]
		public LagunaInputEventConfig[] Binding { get; set; }
		
		/// <summary>
		/// Whether or not this is a toggle binding.
		/// </summary>
		[JsonProperty("isToggle")]
		public bool IsToggle { get; set; }
		
		/// <summary>
		/// How long before this keybind lets go of its held state.
		/// </summary>
		[JsonProperty("deactivationDelay")]
		public int DeactivationDelay { get; set; }
		
		/// <summary>
		/// Whether or not this keybind is enabled.
		/// </summary>
		[JsonProperty("isEnabled")]
		public bool IsEnabled { get; set; }
		#endregion
	}
}
