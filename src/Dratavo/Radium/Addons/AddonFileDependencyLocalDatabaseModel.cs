/*
 * Maps one dependency entry of a stored addon file from JSON: the related addon's ID and relation
 * type. Both setters are private, so only deserialization fills them.
 */
using Dratavo.Domain.Projects.Files;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Addons
{
    public class AddonFileDependencyLocalDatabaseModel
    {
        [JsonProperty(PropertyName = "addonId", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public int AddonId { get; private set; }

        [JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
        public ProjectFileRelationType Type { get; private set; }
    }
}
