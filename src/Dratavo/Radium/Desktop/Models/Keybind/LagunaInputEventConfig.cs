using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Keybind
{
	/// <summary>
	/// Main input event configuration object.
	/// </summary>
	public class LagunaInputEventConfig : IDesktopAdapterModel
	{
		#region Properties
		/// <summary>
		/// The Code for the input.
		/// </summary>
		[JsonProperty("inputCode", NullValueHandling = NullValueHandling.Ignore)]
		public int InputCode { get; set; }
		
		/// <summary>
		/// The input type.
		/// </summary>
		[JsonProperty( "inputType", NullValueHandling = NullValueHandling.Ignore)]
		public int InputType { get; set; }
		
		/// <summary>
		/// The modifiers required.
		/// </summary>
		[JsonProperty( "inputModifiers", NullValueHandling = NullValueHandling.Ignore )]
		public LagunaInputModifier InputModifiers { get; set; }
		
		/// <summary>
		/// The native input string.
		/// </summary>
		[JsonProperty( "nativeInputString", NullValueHandling = NullValueHandling.Ignore)]
		public string NativeInputString { get; set; }
		#endregion
	}
}
