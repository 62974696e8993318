/*
 * Wrappers over ConcurrentDictionary that remove entries or read values and discard the TryRemove
 * and TryGetValue results, so absent keys are silently ignored.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Radium.Extensions
{
    public static class ConcurrentDictionaryExtensions
    {
        public static void Remove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            dictionary.TryRemove(key, out _);
        }

        public static void TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            dictionary.TryRemove(key, out _);
        }

        public static void RemoveAll<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
        {
            foreach (var key in keys)
                dictionary.TryRemove(key, out _);
        }

        public static void RemoveAll<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, System.Func<TValue, bool> predicate)
        {
            // Keys are snapshotted with ToArray before removal. An entry whose value changes after
            // the snapshot is still removed by key, whatever its new value.
            var keysToDelete = dictionary
                .Where(p => predicate(p.Value)) 
                .Select(p => p.Key)
                .ToArray();

            dictionary.RemoveAll(keysToDelete);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary.TryGetValue(key, out var value)) return value;

            // A missing key yields the type's default, for example null for a reference or 0 for
            // int, which can't be told apart from a stored default.
            return default(TValue);
        }
    }
}
