/*
 * Holds a source instance path, a destination instance path and a name, and builds itself from
 * either a JSON object or a JSON string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    public class DuplicateMcInstanceFileArgs
    {
        // The source install path
        public string SourceInstallPath { get; set; }

        //Destination instance install path
        public string DestInstallPath { get; set; }

        public string Name { get; set; }

        public static DuplicateMcInstanceFileArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<DuplicateMcInstanceFileArgs>();
                } else {
                    // Any argument that is not a JObject is cast to string, so a non-null value of
                    // another type fails here and is rethrown wrapped with the type name.
                    return JsonConvert.DeserializeObject<DuplicateMcInstanceFileArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse DuplicateMcInstanceFileArgs", e);
            }
        }
    }
}
