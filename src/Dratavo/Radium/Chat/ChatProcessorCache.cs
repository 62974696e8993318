/*
 * Keeps one process-wide map from a URL to a response object. A lookup returns null when the URL
 * has no entry. A store keeps the first value added for a URL.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Chat
{
    public static class ChatProcessorCache
    {
        private static readonly ConcurrentDictionary<string,object> _cache = new ConcurrentDictionary<string, object>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetCachedResponse(string url)
        {
            if(_cache.ContainsKey(url))
                return _cache[url];

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CacheResponse(string url, object o)
        {
            // TryAdd leaves an existing entry alone, so a later response for the same URL is
            // dropped rather than replacing the cached one.
            _cache.TryAdd(url, o);
        }
    }
}
