/*
 * Holds a single cache switch, EnableModsCache, fixed through the constructor.
 */
namespace Dratavo.Domain.Settings.Global
{
    public class CacheSettings
    {
        public CacheSettings(
            bool enableModsCache)
        {
            EnableModsCache = enableModsCache;
        }

        public bool EnableModsCache { get; private set; }
    }
}
