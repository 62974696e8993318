using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.Models
{
    /// <summary>
    ///     Represents a processor entry in Forge v2 install_profile.json. Single processor executed
    ///     after install is complete
    /// </summary>
    public class Processor
    {
        /// <summary>
        /// Each processor names a jar, its classpath entries and its arguments; any that are absent
        /// stay null.
        /// </summary>
        [JsonProperty("jar", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Jar { get; set; }

        [JsonProperty("classpath", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Classpath { get; set; }

        [JsonProperty("args", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Args { get; set; }
    }
}
