/*
 * Envelope carrying an array of download details under "data"; Data is null, not a zero-length
 * array, when the key is missing.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class DownloadDetailsResponse
	{
        [JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DownloadDetails[] Data { get; set; }

        public DownloadDetailsResponse()
		{
		}
	}
}
