/*
 * A named module inside a mod file with its own long fingerprint; an absent fingerprint key reads
 * as 0.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Files
{
  public class ModFileModule
  {
    [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get; set; }
    [JsonProperty("fingerprint", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public long Fingerprint { get; set; }
  }
}
