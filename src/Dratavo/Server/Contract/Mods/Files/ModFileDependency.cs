/*
 * One dependency of a mod file, naming the mod it points to and, through a domain type, how the
 * two relate.
 */
using Newtonsoft.Json;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Server.Contract.Mods.Files
{
  public class ModFileDependency
  {
    [JsonProperty("modId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int ModId { get; set; }
    [JsonProperty("relationType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public ProjectFileRelationType RelationType { get; set; }
  }
}
