/*
 * Request to install one modpack file, identified by game, project and file IDs, with a name, an
 * install source and an operation ID, each bound to a fixed JSON key.
 */
using FenlaLia.Contract.Project;

namespace FenlaLia.Contract.Modpack
{
    public class InstallModpackRequestModel : BaseServiceRequest<InstallModpackRequestModel>
    {
		[Newtonsoft.Json.JsonProperty("gameId")]
		public int GameId { get; set; }
		[Newtonsoft.Json.JsonProperty("projectId")]
		public int ProjectId { get; set; }
		[Newtonsoft.Json.JsonProperty("fileId")]
		public int FileId { get; set; }
		[Newtonsoft.Json.JsonProperty("name")]
		public string Name { get; set; }
		[Newtonsoft.Json.JsonProperty("installSource")]
		public InstallSource InstallSource { get; set; }
		[Newtonsoft.Json.JsonProperty("operationId")]
		public string OperationId { get; set; }
	
    }
}
