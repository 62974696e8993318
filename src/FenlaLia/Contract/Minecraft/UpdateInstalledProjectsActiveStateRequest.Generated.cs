/*
 * Request body that switches a set of installed projects on or off in one game instance.
 */
using FenlaLia.Contract.Minecraft;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Minecraft
{
	public class UpdateInstalledProjectsActiveStateRequest : BaseServiceRequest<UpdateInstalledProjectsActiveStateRequest>
	{
		/// <summary>
		/// The attributes fix the JSON names, so renaming these properties keeps the wire format
		/// unchanged.
		/// </summary>
		[JsonProperty("GameId")]
		public int GameId { get; set; }
		[JsonProperty("InstanceId")]
		public string InstanceId { get; set; }
		[JsonProperty("ProjectsIds")]
		public string[] ProjectsIds { get; set; }
		[JsonProperty("Enabled")]
		public bool Enabled { get; set; }
	}
}
