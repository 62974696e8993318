/*
 * Window size for older profiles, kept as strings but normalized on every set.
 */
using Dratavo.Common.Base;
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
	[Obfuscation(ApplyToMembers = true)]
	public class Resolution : BaseClass
	{
		private string _height;
		private string _width;

		[JsonProperty(PropertyName = "width")]
		public string Width
		{
			get { return _width; }
			// Unparsable or null input becomes 1024 and values above 9999 become 9999; for example
			// "abc" gives "1024", "12000" gives "9999" and " 800" gives "800".
			set { int width; if ( !int.TryParse( value, out width ) ) { width = 1024; }; if ( width > 9999 ) { width = 9999; } _width = width.ToString(); }
		}
		[JsonProperty(PropertyName = "height")]
		public string Height
		{
			get { return _height; }
			// Same rule with a fallback of 768, so "x" gives "768".
			set { int height; if ( !int.TryParse( value, out height ) ) { height = 768; }; if ( height > 9999 ) { height = 9999; } _height = height.ToString(); }
		}
	}
}
