using Newtonsoft.Json;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// A project file as stored in the local database: the project id and the file id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ProjectVersionLocalDatabaseModel
    {
        [JsonProperty("projectId")]
        public int ProjectId { get; set; }

        [JsonProperty("fileId")]
        public int FileId { get; set; }
    }
}
