/*
 * Extends AudioDeviceSetting with input-device options, each serialized under its own JSON key.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	public class InputDeviceSetting : AudioDeviceSetting
	{
		[JsonProperty("device")]
		public DeviceData Device { get; set; }
		
		/// <summary>
		/// Nullable, so a missing "volume" key yields null instead of zero.
		/// </summary>
		[JsonProperty("volume")]
		public float? Volume { get; set; }
		
		[JsonProperty("boostMicrophone")]
		public bool BoostMicrophone { get; set; }
		
		[JsonProperty("automaticGainControl")]
		public bool AutomaticGainControl { get; set; }
	}
}
