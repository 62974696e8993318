/*
 * Maps a locally stored game prerequisite record, with its id, type and linked project version, to
 * and from JSON.
 */
using Dratavo.Domain.Games.Prerequisites;
using Newtonsoft.Json;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// Opt-in means only JsonProperty-marked members serialize; Json.NET still fills their private
    /// setters.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class GamePrerequisiteLocalDatabaseModel
    {
        /// <summary>
        /// Gets the database identifier of the model.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; private set; }

        [JsonProperty("type")]
        public PrerequisiteType Type { get; set; }

        [JsonProperty("projectVersion")]
        public ProjectVersionLocalDatabaseModel ProjectVersion { get; private set; }
    }
}
