using System;
using Dratavo.Radium.InstallManagement;
using Dratavo.ServiceClients;

namespace Dratavo.Radium.Addons.Interfaces
{
    /// <summary>
    /// Contract for a local cache of TDatabaseType items obtained from a remote source.
    /// GetRemoteItems supplies the items, IsCollectionValid checks a collection, and
    /// ProcessRemoteItems takes one and reports whether it was processed. UpdateCache can be
    /// forced, made to wait for completion, or kept silent. GetLastUpdated gives the local cache
    /// time. GetServiceLastUpdated gives the service's own time and is null when the service does
    /// not provide one. GetServiceTimestamp wraps its DateTime in a ServiceResponse.
    /// </summary>
    public interface IBaseAddonServiceDatabase<TKeyType, TDatabaseType>
    {

        /// <summary>
        /// UpdateCache is an implementation of the IBaseClientDatabase interface.
        /// </summary>
        /// <param name="force">Set to true to force a cache update.</param>
        /// <param name="runSynchronously">Set to true to run for the database to update.</param>
        /// <param name="isSilent">If true, will not show a progress notification</param>
        void UpdateCache(bool force, bool runSynchronously, bool isSilent);

        /// <summary>
        /// ProcessRemoteItems is an implementation of the IBaseAddonServiceDatabase interface.
        /// </summary>
        /// <param name="items">An array of items to process.</param>
        /// <returns>true if the remote items were processed, false otherwise.</returns>
        bool ProcessRemoteItems(TDatabaseType[] items);

        /// <summary>
        /// GetRemoteItems is an implementation of the IBaseAddonServiceDatabase interface.
        /// </summary>
        /// <returns>Returns an array of items from a remote source.</returns>
        TDatabaseType[] GetRemoteItems();

        /// <summary>
        /// GetFriendlyName is an implementation of IBaseAdodnServiceDatabase.
        /// </summary>
        /// <returns>Returns a friendly name of a task.</returns>
        string GetFriendlyName();

        /// <summary>
        /// TaskOnCompleted is an implementation of the IBaseAddonServiceDatabase interface.
        /// </summary>
        /// <param name="args">Task completion arguments.</param>
        void TaskOnCompleted(InstallTaskCompletedEventArgs args);

        /// <summary>
        /// IsCollectionValid is an implementation of the IBaseAddonServiceDatabase interface.
        /// </summary>
        /// <param name="collection">The collection of items to check.</param>
        /// <returns>Returns true if the collection is valid, false on failure.</returns>
        bool IsCollectionValid(TDatabaseType[] collection);

        /// <summary>
        /// GetServiceTimestamp is an implementation of the IBaseAddonService interface.
        /// </summary>
        ServiceResponse<DateTime> GetServiceTimestamp();

        /// <summary>
        /// IsCacheExpired is an implementation of the IBaseAddonService interface.
        /// </summary>
        /// <returns>true if the cache is out of data</returns>
        bool IsCacheExpired();

        /// <summary>
        /// HasCache is an implementation of the IBaseAddonService interface.
        /// </summary>
        /// <returns></returns>
        bool HasCache();

        /// <summary>
        /// GetLastUpdated is an implementation of the IBaseAddonService interface.
        /// </summary>
        DateTime GetLastUpdated();

        /// <summary>
        /// GetServiceLastUpdated Gets the last time the Service has updated this data if it's available.
        /// </summary>
        /// <returns></returns>
        DateTime? GetServiceLastUpdated();

        
    }
}
