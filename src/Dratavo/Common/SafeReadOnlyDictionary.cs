using System;
using System.Collections;
using System.Collections.Generic;

namespace Dratavo.Common
{
    /// <summary>
    /// A read-only dictionary of values keyed by a selector: the indexer answers default(TValue) for a
    /// missing key instead of throwing, and enumerating it yields the values. A key met twice keeps
    /// the first value.
    /// </summary>
    public class SafeReadOnlyDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
        private readonly List<TValue> _values = new List<TValue>();

        public SafeReadOnlyDictionary(IEnumerable<TValue> values, Func<TValue, TKey> keySelector)
        {
            foreach (TValue value in values)
            {
                TKey key = keySelector(value);
                if (key == null || _items.ContainsKey(key))
                    continue;
                _items.Add(key, value);
                _values.Add(value);
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                return key != null && _items.TryGetValue(key, out value) ? value : default(TValue);
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
