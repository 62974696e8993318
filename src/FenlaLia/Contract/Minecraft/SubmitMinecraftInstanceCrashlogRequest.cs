
/*
 * Request that submits a crash log by file name, with a reporter and an optional message.
 */
namespace FenlaLia.Contract.Minecraft
{
    public class SubmitMinecraftInstanceCrashlogRequest : BaseServiceRequest<SubmitMinecraftInstanceCrashlogRequest>
    {
		[Newtonsoft.Json.JsonProperty("reporter")]
		public string Reporter { get; set; }
		/// <summary>
		/// When null, this key is left out of the JSON instead of being written as null.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("message", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Message { get; set; }
		[Newtonsoft.Json.JsonProperty("filename")]
		public string Filename { get; set; }
	}
}
