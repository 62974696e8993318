/*
 * Extends the Manifest model with game and version fields, read from and written to JSON under
 * camel-case names. Null version strings and a null version type id are left out when serializing.
 */
using Dratavo.Radium.Extensions;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Modpacks.Models
{
  public class ModpackInstanceManifestModel : Manifest
  {
    [JsonProperty(PropertyName = "gameId", NullValueHandling = NullValueHandling.Ignore)]
    public Int32 GameId { get; set; }

    [JsonProperty(PropertyName = "gameVersionTypeId", NullValueHandling = NullValueHandling.Ignore)]
    public Int32? GameVersionTypeId { get; set; }

    [JsonProperty(PropertyName = "modpackVersion", NullValueHandling = NullValueHandling.Ignore)]
    public String ModpackVersion { get; set; }

    [JsonProperty(PropertyName = "gameVersion", NullValueHandling = NullValueHandling.Ignore)]
    public String GameVersion { get; set; }
  }
}
