/*
 * Caches, per Type, the methods marked with MirroredMethodAttribute. They are found by reflection
 * the first time a type is indexed and reused afterwards until Clear empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.Common;

namespace Dratavo.Radium.Html.Mirror
{
    public class MirroredMethodCache
    {
        private readonly SimpleCache<Type, CachedMethodInfos> _cache = new SimpleCache<Type, CachedMethodInfos>();
    
        public CachedMethodInfos this[Type key]
        {
            get
            {
                return _cache.GetOrCreate(key, () => GetCachedMethods(key));
            }
        }
    
        private static CachedMethodInfos GetCachedMethods(Type type)
        {
            var providerItemInfos = GetMirroredMethodInfos(type);
            return new CachedMethodInfos(providerItemInfos);
        }
    
        private static IEnumerable<MirroredMethodInfo> GetMirroredMethodInfos(Type type)
        {
            // Includes public and non-public, instance and static methods, but drops special-name
            // ones such as property and event accessors and operator methods.
            foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Where(m => !m.IsSpecialName))
            {
                if (SafeReadOnlyDictionaryExtensions.HasAttribute<MirroredMethodAttribute>(m, true))
                {
                    yield return new MirroredMethodInfo(m);
                }
            }
        }
    
        /// <summary>
        /// After clearing, the next index lookup scans the type by reflection again.
        /// </summary>
        public void Clear()
        {
            _cache.Clear();
        }
    }
}
