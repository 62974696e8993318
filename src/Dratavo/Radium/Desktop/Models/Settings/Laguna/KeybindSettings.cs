/*
 * Groups keybind state for JSON storage: a map from string key to an enabled flag, and an array of
 * LagunaKeybind entries.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Keybind;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	public class KeybindSettings : IDesktopAdapterModel
	{
		[JsonProperty("enabled")]
		public Dictionary<string, bool> Enabled { get; set; }

		[JsonProperty("settings")]
		public LagunaKeybind[] Settings { get; set; }
	}
}
