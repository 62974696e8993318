/*
 * Identifies one file in a modpack manifest by project and file ID, along with whether it is
 * required.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class ManifestResource
    {
        public ManifestResource()
        {
            // Required starts as true, so a resource counts as required unless another value is
            // assigned.
            this.Required = true;
        }

        [JsonProperty(PropertyName = "projectID")]
        public int ProjectID { get; set; }

        [JsonProperty(PropertyName = "fileID")]
        public int FileID { get; set; }

        [JsonProperty(PropertyName = "required")]
        public bool? Required { get; set; }
    }
}
