namespace FenlaLia.Contract.Games.Instance
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Updates properties in an instance.
    /// </summary>
    public class InstancePropertiesChange : BaseServiceRequest<InstancePropertiesChange>
    {
        /// <summary>
        /// Gets the date and time that the instance was last launched.
        /// </summary>
        [JsonProperty(PropertyName = "lastPlayed")]
        public DateTime? LastPlayed
        {
            get;
            // The private setter is still populated during deserialization because of the
            // JsonProperty attribute, so values arrive only through JSON.
            private set;
        }

        /// <summary>
        /// Gets the total number of times this instance has been launched.
        /// </summary>
        [JsonProperty(PropertyName = "playedCount")]
        public int? PlayedCount
        {
            get;
            // Nullable so a request can leave the launch count unset; null means no count was
            // supplied.
            private set;
        }
    }
}
