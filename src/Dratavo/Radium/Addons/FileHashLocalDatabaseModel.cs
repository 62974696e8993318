/*
 * JSON record of one file hash, holding its type and value; Value has a private setter, so
 * deserialization sets it.
 */
using System;
using Dratavo.Domain.Projects.Files.Integrity;
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
    public class FileHashLocalDatabaseModel
    {
        [JsonProperty( "type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
        public FileHashType Type { get; set; }

        [JsonProperty( "value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore )]
        public string Value { get; private set; }
    }
}
