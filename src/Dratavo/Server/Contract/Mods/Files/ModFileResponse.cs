/*
 * Envelope for one mod file under the "data" key.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class ModFileResponse
	{
		[JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ModFile Data { get; set; }

    /// <summary>
    /// A single instance shared by every user of Empty, created with Data null.
    /// </summary>
    public static ModFileResponse Empty = new ModFileResponse();
	}
}
