/*
 * Keeps values by key in a thread-safe dictionary that subclasses can read directly. GetOrCreate
 * returns the stored value, or builds one with the factory, stores it and returns it. The indexer
 * setter and AddOrUpdate overwrite an entry, and Clear empties the store.
 */
using System;
using System.Collections.Concurrent;

namespace Dratavo.Common.Base
{
    public class Cache<TKey, TValue>
    {
        protected readonly ConcurrentDictionary<TKey, TValue> _cachedData = new ConcurrentDictionary<TKey, TValue>();

        public virtual TValue GetOrCreate(TKey key, Func<TValue> createValue)
        {
            TValue value;
            if (_cachedData.TryGetValue( key, out value ) )
            {
                return value;
            }

            // On a miss the factory runs outside any lock, and its result is assigned under the
            // key, replacing whatever is stored there by then.
            value = createValue();
            _cachedData[key] = value;

            return value;
        }

        public virtual TValue this[TKey key]
        {
            set
            {
                _cachedData[key] = value;
            }
        }

        public virtual void AddOrUpdate(TKey key, TValue value)
        {
            _cachedData[key] = value;
        }

        public virtual void Clear()
        {
            _cachedData.Clear();
        }
    }
}
