using System;
using System.Collections.Generic;

namespace Dratavo.Common
{
    /// <summary>
    /// A thread-safe key/value cache: GetOrCreate makes a missing value once, with the factory
    /// given, and keeps it until Clear.
    /// </summary>
    public class SimpleCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public TValue GetOrCreate(TKey key, Func<TValue> create)
        {
            lock (_items)
            {
                TValue value;
                if (!_items.TryGetValue(key, out value))
                {
                    value = create();
                    _items[key] = value;
                }
                return value;
            }
        }

        public void Clear()
        {
            lock (_items)
                _items.Clear();
        }
    }
}
