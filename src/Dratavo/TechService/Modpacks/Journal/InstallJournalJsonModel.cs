/*
 * The on-disk shape of the install journal, with the JSON property names fixed by attributes, so
 * renaming these C# properties does not change the file format.
 */
using Dratavo.Domain.Operation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.TechService.Modpacks.Journal
{
    public class InstallJournalJsonModel
    {
        [JsonProperty("taskType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public OperationTaskType TaskType { get; set; }

        [JsonProperty("installSource")]
        public int? InstallSource { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        public static InstallJournalJsonModel FromJson(string json)
        {
            return JsonConvert.DeserializeObject<InstallJournalJsonModel>(json);
        }
    }
}
