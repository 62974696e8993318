/*
 * Generic contract for a cached addon database. It reports a friendly name and whether a cache
 * exists, gives local and service update timestamps, and validates its cache against a service
 * timestamp.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Radium.Addons.Interfaces
{
    public interface IBaseAddonServiceDatabase<TKeyType, TDatabaseType, TServerType>
    {
        string GetFriendlyName();

        Task<bool> ValidateCacheAsync(DateTime? serviceLastUpdatedTimestamp);

        bool HasCache();
        Task<DateTime?> GetLastUpdatedAsync();
        Task<DateTime?> GetServiceLastUpdatedAsync();
    }
}
