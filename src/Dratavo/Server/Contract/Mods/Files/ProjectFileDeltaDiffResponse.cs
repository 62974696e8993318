using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Files
{
	/// <summary>
	/// Wraps the record under "data"; a missing key leaves Data null.
	/// </summary>
	public class ProjectFileDeltaDiffResponse
	{
		[JsonProperty("data", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
		public ProjectFileDeltaDiff Data { get; set; }

	} //End of Class

} //End of Namespace
