using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Radium.Addons.Models
{
	/// <summary>
	/// No opt-in attribute here, so every public property is serialized. Source and Target are
	/// written even when null. The other members are left out when null, and a JSON null for them
	/// never calls the setter. Find and FindRegexp hold delete patterns; Filter and FilterRegexp
	/// hold name filters.
	/// </summary>
	public class AddonFileInstallMetadataItem
	{
		/// <summary>
		/// The source folder in the archive
		/// </summary>
		[JsonProperty("source")]
		public string Source { get; set; }

		/// <summary>
		/// The find (delete) in the archive
		/// </summary>
		[JsonProperty("find", NullValueHandling = NullValueHandling.Ignore)]
		public string Find { get; set; }

		/// <summary>
		/// The find (delete) using regexp in the archive
		/// </summary>
		[JsonProperty("find_regexp", NullValueHandling = NullValueHandling.Ignore)]
		public string FindRegexp { get; set; }

		/// <summary>
		/// The target folder within the /Interface/Addons/ folder
		/// </summary>
		[JsonProperty("target")]
		public string Target { get; set; }

		/// <summary>
		/// The new name for the copy target
		/// </summary>
		[JsonProperty("as", NullValueHandling = NullValueHandling.Ignore)]
		public string As { get; set; }

		/// <summary>
		/// The file and directory name filters. If object, it is an array.
		/// </summary>
		[JsonProperty("filter", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(FilterStringConverter))]
		public List<string> Filter { get; set; }

		/// <summary>
		/// The file and directory regexp name filters. If object, it is an array.
		/// </summary>
		[JsonProperty("filter_regexp", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(FilterStringConverter))]
		public List<string> FilterRegexp { get; set; }
        }
}
