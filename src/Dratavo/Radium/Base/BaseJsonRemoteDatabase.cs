/*
 * Base for data sets published as JSON feeds. It reads a remote version timestamp, compares it
 * with the subclass's local one, and fetches the feed through an UpdateRemoteDatabaseTask. That
 * task runs either inline or queued on a task manager shared by every instance with the same
 * TCollection. When a task runs to completion, TaskOnCompleted validates the result and hands it
 * to ProcessRemoteCollection; a rejected collection invalidates the task. Subclasses supply the
 * feed URL, the local timestamp and the validity check.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Common.Base;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Networking;

namespace Dratavo.Radium.Base
{
	public abstract class BaseJsonRemoteDatabase<TCollection> : BaseClass where TCollection : class
	{
		protected readonly LogCategory _logger;

		protected abstract bool CacheLocally { get; }

		public abstract string RelativeFeedUrl { get; }

		public virtual string RelativeVersionUrl
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Example: a feed URL of "feeds/items" gives "feeds/items/versions", to which
				// GetRemoteCacheTimestamp then appends ".json" and a query.
				return this.RelativeFeedUrl + "/versions";
			}
		}

		/// <summary>
		/// Static in a generic class, so each closed TCollection type gets its own manager, built
		/// and started once in the static constructor.
		/// </summary>
		private static readonly InstallTaskManager InstallTaskManager;
		private InstallToken _installToken;
		public virtual InstallToken InstallToken
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._installToken;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				base.SetField<InstallToken>(ref this._installToken, value, "InstallToken");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected BaseJsonRemoteDatabase()
		{
			this._logger = new LogCategory(base.GetType().Name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static BaseJsonRemoteDatabase()
		{
			BaseJsonRemoteDatabase<TCollection>.InstallTaskManager = new InstallTaskManager(new InstallTaskManagerConfig(2, 1));
			BaseJsonRemoteDatabase<TCollection>.InstallTaskManager.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public long GetRemoteCacheTimestamp()
		{
			long result;
			try
			{
				// A new GUID in the query makes each request URL unique, so HTTP caches cannot
				// answer with a stored copy.
				string url = string.Format("{0}.json?cb={1}", this.RelativeVersionUrl, Guid.NewGuid());
				// The response body must be a plain integer. A download or parse failure returns
				// 0, which IsCacheExpired reports as no update unless the local timestamp is
				// negative.
				result = long.Parse(StaticContentHelper.DownloadString(url, 5));
			}
			catch (Exception exception)
			{
				this._logger.Error(exception, "Could not get remote database cache timestamp", this.RelativeVersionUrl);
				return 0L;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsCacheExpired(long remoteCacheTimestamp)
		{
			bool result;
			try
			{
				long localCacheTimestamp = this.GetLocalCacheTimestamp();
				// The comparison is strictly greater: local 100 and remote 101 means expired,
				// while equal values do not.
				bool isExpired = remoteCacheTimestamp > localCacheTimestamp;
				this._logger.Info(isExpired ? "Remote update found!" : "No remote update found.", new
				{
					LocalCacheTimestamp = localCacheTimestamp,
					RemoteCacheTimestamp = remoteCacheTimestamp
				});
				result = isExpired;
			}
			catch (Exception exception)
			{
				this._logger.Error(exception, null, null);
				// A failure here reports the cache as not expired.
				result = false;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void UpdateCache(bool force, bool runSynchronously = false, bool isSilent = false)
		{
			// With the manager unavailable, a queued update is dropped quietly; a synchronous run
			// bypasses the manager and still proceeds.
			if (!BaseJsonRemoteDatabase<TCollection>.InstallTaskManager.IsAvailable && !runSynchronously)
			{
				return;
			}
			UpdateRemoteDatabaseTask<TCollection> updateRemoteDatabaseTask = 
				new UpdateRemoteDatabaseTask<TCollection>(this, this._logger, force, 
				isSilent == true ? InstallTaskReportsStatusType.No : InstallTaskReportsStatusType.Yes);
			if (!isSilent)
			{
				// Only non-silent updates publish their token, matching the status reporting
				// chosen above.
				this.InstallToken = updateRemoteDatabaseTask.Token;
			}
			// The handler is subscribed before the task runs, so the synchronous path also reaches
			// TaskOnCompleted.
			updateRemoteDatabaseTask.Completed += this.TaskOnCompleted;
			if (runSynchronously)
			{
				updateRemoteDatabaseTask.RunSynchronously();
				return;
			}
			try
			{
				BaseJsonRemoteDatabase<TCollection>.InstallTaskManager.Enqueue(updateRemoteDatabaseTask);
			}
			catch (Exception exception)
			{
				this._logger.Error(exception, "Could not queue install task for DB update", null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void TaskOnCompleted(InstallTaskCompletedEventArgs args)
		{
			// Tasks that ended any other way are ignored; only a run to completion is inspected.
			if (args.Reason != InstallTaskCompletedEventArgs.Reasons.RanToCompletion)
			{
				return;
			}
			try
			{
				if (args.Result == null)
				{
					this._logger.Info("Did not pull new data from DB", null);
				}
				else
				{
					TCollection collection = (TCollection)((object)args.Result);
					if (!this.IsCollectionValid(collection))
					{
						this._logger.Error("Received invalid remote collection from update", null);
					}
					else if (!this.ProcessRemoteCollection(collection))
					{
						// A collection that ProcessRemoteCollection declines, such as one with an
						// old timestamp, marks the task invalid.
						args.Invalidate();
					}
				}
			}
			catch (Exception exception)
			{
				this._logger.Error(exception, "Error received when checking remote database for updates", null);
			}
		}

		public abstract bool ProcessRemoteCollection(TCollection collection);

		protected abstract long GetLocalCacheTimestamp();

		protected abstract bool IsCollectionValid(TCollection collection);
	}
}
