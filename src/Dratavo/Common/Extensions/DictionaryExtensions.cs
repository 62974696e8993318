using System.Collections.Generic;

namespace Dratavo.Common.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value under <paramref name="key"/>, or default(TValue) when there is none.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
