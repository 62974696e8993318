/*
 * Keeps a thread-safe in-memory map of items pulled from a remote service and decides when to
 * download them again. Subclasses supply the service timestamp, the local last-updated time, the
 * download itself and the step that turns downloaded items into _collection. The first
 * GetCollectionAsync or GetByKeyAsync call runs InitializeAsync(true, true), which forces a
 * download. Later GetCollectionAsync calls try a refresh once _serviceUpdateInterval has passed,
 * and download only when the service timestamp is newer than the local one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Logging;

namespace Dratavo.Radium.Addons
{
    using Dratavo.Radium.Addons.Interfaces;
    
    public abstract class BaseAddonServiceDatabase<TKeyType, TDatabaseType, TServerType> : IBaseAddonServiceDatabase<TKeyType, TDatabaseType, TServerType>
    {
        static TimeSpan DefaultServiceUpdateInterval = TimeSpan.FromMinutes( 10 );

        protected readonly ConcurrentDictionary<TKeyType, TDatabaseType> _collection;

        /// <summary>
        /// Set by MarkCollectionUpToDate; it starts far in the past so the first interval check in
        /// GetCollectionAsync counts as elapsed.
        /// </summary>
        DateTime _collectionLastUpdated;
        readonly TimeSpan _serviceUpdateInterval;

        protected readonly LogCategory Logger;
        protected readonly object _syncRoot = new object();
        /// <summary>
        /// Read without a lock by InitializeAsync and VerifyInitializationAsync; volatile makes a
        /// write from one thread visible to the others.
        /// </summary>
        protected volatile bool _hasInitialized = false;

        public abstract Task<DateTime?> GetLastUpdatedAsync();
        /// <summary>
        /// Returning true marks the collection up to date; false leaves the interval clock alone,
        /// so the next GetCollectionAsync tries again.
        /// </summary>
        protected abstract bool ProcessRemoteItems(IEnumerable<TServerType> items);
        protected abstract Task<IEnumerable<TServerType>> GetRemoteItemsAsync();
        public abstract string GetFriendlyName();

        protected BaseAddonServiceDatabase( TimeSpan? serviceUpdateInterval = null )
        {
            _collection = new ConcurrentDictionary<TKeyType, TDatabaseType>();
            _collectionLastUpdated = DateTime.MinValue.ToUniversalTime();

            _serviceUpdateInterval = serviceUpdateInterval ?? DefaultServiceUpdateInterval;

            Logger = new LogCategory( GetType().Name );
        }

        /// <summary>
        /// With updateRemoteCache false this only sets the flag, and the collection stays empty
        /// until the interval check in GetCollectionAsync refreshes it.
        /// </summary>
        public async Task InitializeAsync( bool requireData, bool updateRemoteCache )
        {
            if ( _hasInitialized )
                return;

            _hasInitialized = false;

            if ( updateRemoteCache )
                await UpdateCacheAsync( requireData );

            _hasInitialized = true;
        }

        public async Task UpdateCacheAsync( bool force )
        {
            DateTime? serviceLastUpdatedTimestamp = await GetServiceLastUpdatedAsync();

            if ( !serviceLastUpdatedTimestamp.HasValue && HasCache() )
            {
                Logger.Warn( "Service down and we have a cache. Skipping refresh." );
                return;
            }

            IEnumerable<TServerType> downloadedCache;

            // Forced refreshes skip the timestamp check. Unforced ones stop here when
            // ValidateCacheAsync finds the local copy current, which also restarts the interval
            // clock.
            if ( !force && await ValidateCacheAsync( serviceLastUpdatedTimestamp ) )
            {
                Logger.Debug( $"Database cache for {GetFriendlyName()} not expired: skipping refresh." );
                return;
            }

            var sw = Stopwatch.StartNew();

            downloadedCache = await GetRemoteItemsAsync();

            sw.Stop();
            Logger.Info( "Completed download of cache", new { ServiceName = GetFriendlyName(), DownloadTimeMs = sw.ElapsedMilliseconds.ToString( "###,##0.00" ) } );

            // A null download leaves the map and its timestamp untouched; an empty one still goes
            // to ProcessRemoteItems.
            if ( downloadedCache == null )
            {
                Logger.Error( $"{GetFriendlyName()} Collection is null" );
                return;
            }
            else if ( downloadedCache.IsEmpty() )
            {
                Logger.Info( $"{GetFriendlyName()} Collection is empty" );
            }

            if ( ProcessRemoteItems( downloadedCache ) )
                MarkCollectionUpToDate();
        }

        public async Task<ConcurrentDictionary<TKeyType, TDatabaseType>> GetCollectionAsync()
        {
            await VerifyInitializationAsync();

            // Example: with the ten-minute default and a mark at 12:00, a call at 12:09 returns
            // the map as is, while a call at 12:10 runs an unforced UpdateCacheAsync.
            if ( DateTime.UtcNow.Subtract( _collectionLastUpdated ) >= _serviceUpdateInterval )
                await UpdateCacheAsync( false );

            return _collection;
        }

        public bool HasCache()
        {
            return _collection != null && _collection.Count > 0;
        }

        /// <summary>
        /// Unlike GetByKeyAsync, this triggers no initialization; a missing key gives
        /// default(TDatabaseType).
        /// </summary>
        public TDatabaseType GetByKey( TKeyType key )
        {
            if ( _collection.TryGetValue( key, out TDatabaseType dbType ) )
                return dbType;

            return default( TDatabaseType );
        }

        public async Task<TDatabaseType> GetByKeyAsync( TKeyType key )
        {
            await VerifyInitializationAsync();

            if ( _collection.TryGetValue( key, out TDatabaseType dbType ) )
                return dbType;

            return default( TDatabaseType );
        }

        #region Timestamp Comparison

        protected abstract Task<DateTime?> GetServiceTimestampAsync();

        public Task<DateTime?> GetServiceLastUpdatedAsync()
        {
            return GetServiceTimestampAsync();
        }

        public async Task<bool> ValidateCacheAsync( DateTime? serviceLastUpdatedTimestamp )
        {
            if ( !serviceLastUpdatedTimestamp.HasValue )
                return false;

            DateTime? lastUpdated = await GetLastUpdatedAsync();

            // True when the local time is at or after the service time, and also when the local
            // time is null, because a lifted comparison with null is false. Example: local 12:00
            // and service 12:05 give false, so a download follows.
            bool cacheExpired = !( lastUpdated < serviceLastUpdatedTimestamp );

            if ( cacheExpired )
                MarkCollectionUpToDate();

            return cacheExpired;
        }

        #endregion

        private async Task VerifyInitializationAsync()
        {
            if ( _hasInitialized )
                return;

            await InitializeAsync( true, true );
        }

        /// <summary>
        /// Ensures local copy will no re-download because timestamp remains </=
        /// </summary>
        void MarkCollectionUpToDate()
        {
            _collectionLastUpdated = DateTime.UtcNow;
        }
    }
}
