using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models;

/// <summary>
/// Represents an object of processors that invoke Java Applications for server / client side mod installations.
/// </summary>
public class Processor
{
    /// <summary>
    /// Jar to invoke\
    /// Generally does not have a `Main-Class` for some reason.
    /// </summary>
    [JsonProperty("jar", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Jar { get; set; }

    /// <summary>
    /// Classpath needed to invoke this
    /// </summary>
    [JsonProperty("classpath", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Classpath { get; set; }

    /// <summary>
    /// Arguments supplied at this Processing Step.
    /// </summary>
    [JsonProperty("args", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Args { get; set; }
}
