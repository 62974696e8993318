/*
 * Holds the "install" array of install items, read and written with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.Radium.Addons.Models
{
	/// <summary>
	/// Opt-in serialization: only members marked JsonProperty are read or written.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class AddonFileInstallMetadata
	{
		[JsonProperty("install")]
		public List<AddonFileInstallMetadataItem> Install { get; set; }
        }
}
