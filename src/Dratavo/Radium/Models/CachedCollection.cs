/*
 * Pairs an array of items with a timestamp and serializes only those two fields, as the JSON
 * properties items and timestamp; opt-in serialization ignores the public getters.
 */
namespace Dratavo.Radium.Models
{
    using Dratavo.AddOns;
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public class CachedCollection<TItem>
    {
        /// <summary>
        /// Leaves Items null and Timestmap 0 unless values are supplied.
        /// </summary>
        public CachedCollection()
        {
        }

        public CachedCollection(TItem[] items, long timestamp)
        {
            _items = items;
            _timestamp = timestamp;
        }

        public TItem[] Items
        {
            get
            {
                return _items;
            }
        }

        public long Timestmap
        {
            get
            {
                return _timestamp;
            }
        }

        [JsonProperty("items")]
        private readonly TItem[] _items;

        [JsonProperty("timestamp")]
        private readonly long _timestamp;
    }
}
