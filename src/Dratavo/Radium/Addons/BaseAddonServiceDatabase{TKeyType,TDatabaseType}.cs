/*
 * Keeps an in-memory keyed cache of remote records, which subclasses fetch and apply while the
 * shared code decides when to refresh and handles the outcome. Initialize, UpdateCache or a stale
 * GetCollection call builds an UpdateRemoteBaseAddonServiceDatabase task. The task either runs
 * inline or is queued on a static InstallTaskManager. On completion, TaskOnCompleted casts the
 * task result to an item array and passes it to the subclass's ProcessRemoteItems, which fills
 * _collection. A successful pass stamps _collectionLastUpdated and raises Updated, and
 * GetCollection compares that stamp with the update interval to decide whether to refresh
 * synchronously before returning.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Threading;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Addons.Interfaces;
using Dratavo.Radium.Base;
using Dratavo.Radium.InstallManagement;
using Dratavo.ServiceClients;

namespace Dratavo.Radium.Addons {
	public abstract class BaseAddonServiceDatabase<TKeyType, TDatabaseType> : BaseClass, IBaseAddonServiceDatabase<TKeyType, TDatabaseType> {
		#region Events

		public event EventHandler Updated;
		public event EventHandler DatabaseLoaded;

		/// <summary>
		/// Used when the constructor receives no interval.
		/// </summary>
		private static TimeSpan DefaultServiceUpdateInterval = TimeSpan.FromMinutes(10);

		#endregion

		#region Fields

		private InstallToken _installToken;

		/// <summary>
		/// Filled only by subclasses, through ProcessRemoteItems or direct adds, and handed out by
		/// reference, so callers of GetCollection see later changes.
		/// </summary>
		protected readonly ConcurrentDictionary<TKeyType, TDatabaseType> _collection;

		/// <summary>
		/// Starts at DateTime.MinValue, so with the default interval the first GetCollection call
		/// always finds the cache stale and refreshes.
		/// </summary>
		private DateTime _collectionLastUpdated;

		private TimeSpan _serviceUpdateInterval;

		/// <summary>
		/// A static field in a generic class exists once per closed type, so for example every
		/// &lt;int, Category&gt; database shares one manager while &lt;int, BrowsableAddon&gt; gets
		/// another. Start is called from every constructor.
		/// </summary>
		private static readonly InstallTaskManager InstallTaskManager = new InstallTaskManager(new InstallTaskManagerConfig(int.MaxValue, 2));

		#endregion

		#region Constructor

		public BaseAddonServiceDatabase(Expression<Func<TDatabaseType, TKeyType>> keySelector, TimeSpan? serviceUpdateInterval = null) {
			this._collection = new ConcurrentDictionary<TKeyType, TDatabaseType>();
			this._collectionLastUpdated = DateTime.MinValue.ToUniversalTime();
			this._serviceUpdateInterval = serviceUpdateInterval ?? DefaultServiceUpdateInterval;
			this.Logger = new Logging.LogCategory(this.GetType().Name);
			InstallTaskManager.Start();
		}

		#endregion

		#region Basics

		protected readonly object _syncRoot = new object();

		protected readonly Logging.LogCategory Logger;

		/// <summary>
		/// Read and written under _syncRoot in Initialize, so concurrent callers load at most once.
		/// </summary>
		protected volatile bool _hasInitialized;

		/// <summary>
		/// A caller that cannot take the lock within 5 seconds returns with nothing loaded, and
		/// calls after the first return at once. Events fire after the lock is released and only on
		/// the first successful pass, even when updateRemoteCache is false or the update was only
		/// queued.
		/// </summary>
		public void Initialize(bool requireData, bool updateRemoteCache, bool runSynchronously = true) {
			if (!Monitor.TryEnter(this._syncRoot, 5000)) {
				return;
			}
			try {
				if (this._hasInitialized) {
					return;
				}
				// Set before loading so that repeat calls stop early, and cleared again in the
				// catch so that a failed first load can be retried.
				this._hasInitialized = true;

				if (updateRemoteCache) {
					// requireData becomes the force flag of the update task.
					this.UpdateCache(requireData, runSynchronously);
				}

			} catch (Exception e) {
				this._hasInitialized = false;
				throw e;
			} finally {
				Monitor.Exit(this._syncRoot);
			}
			this.OnUpdated();
			this.RaiseDatabaseLoaded();
		}

		#endregion

		#region Properties

		public virtual InstallToken InstallToken {
			get { return this._installToken; }
			set { this.SetField(ref this._installToken, value); }
		}

		#endregion

		#region Methods

		public bool IsCollectionValid(TDatabaseType[] collection) {
			return collection != null && collection.Length != 0;
		}

		public void UpdateCache(bool force, bool runSynchronously = false, bool isSilent = false) {
			// When slient, we want to ignore everything about tracking this update
			if (!InstallTaskManager.IsAvailable && !runSynchronously) {
				return;
			}

			UpdateRemoteBaseAddonServiceDatabase<TKeyType, TDatabaseType> task = new UpdateRemoteBaseAddonServiceDatabase<TKeyType, TDatabaseType>(this, Logger, force, isSilent ? InstallTaskReportsStatusType.Never : InstallTaskReportsStatusType.IfError);

			if (!isSilent) {
				this.InstallToken = task.Token;
			}

			// Subscribed before the task is run or queued, so its completion reaches
			// TaskOnCompleted.
			task.Completed += this.TaskOnCompleted;

			if (runSynchronously) {
				task.RunSynchronously();
			} else {
				try {
					InstallTaskManager.Enqueue(task);
				} catch (Exception ex) {
					// Enqueue failures are only logged, and the collection stays as it was.
					this.Logger.Error(ex, "Failed to enqueue cache update!");
				}
			}
		}

		/// <summary>
		/// Refreshes inline, without forcing, once the interval has passed since the last
		/// successful process. For example, with a 10-minute interval and a last update at 12:00, a
		/// call at 12:10 refreshes first. A failed refresh leaves the stamp unchanged, so each
		/// later call tries again inline.
		/// </summary>
		public ConcurrentDictionary<TKeyType, TDatabaseType> GetCollection() {
			if (DateTime.UtcNow.Subtract(this._collectionLastUpdated) >= this._serviceUpdateInterval) {
				UpdateCache(false, true);
			}
			return this._collection;
		}
		/// <summary>
		/// If fetch has not been trigger then _collection is null/empty.
		/// </summary>
		public bool HasCache() {
			return _collection != null && _collection.Count > 0;
		}

		public abstract DateTime GetLastUpdated();

		public abstract bool ProcessRemoteItems(TDatabaseType[] items);

		public abstract TDatabaseType[] GetRemoteItems();

		/// <summary>
		/// Error and Cancelled outcomes only log, and a null Result means nothing newer was found.
		/// Otherwise Result must be a TDatabaseType[]. A false return from ProcessRemoteItems
		/// invalidates the args instead of stamping the time. Exceptions, including a failed cast,
		/// are logged, not rethrown.
		/// </summary>
		public virtual void TaskOnCompleted(InstallTaskCompletedEventArgs args) {
			if (args.Reason == InstallTaskCompletionReason.Error) {
				this.Logger.Warn(args.Exception, "Error fetching remote database " + this.GetFriendlyName());
				return;
			}

			if (args.Reason == InstallTaskCompletionReason.Cancelled) {
				this.Logger.Info("Remote database fetch cancelled for " + this.GetFriendlyName());
				return;
			}

			try {
				if (args.Result == null) {
					this.Logger.Info("Remote " + this.GetFriendlyName() + " database has nothing newer than local database.");
					return;
				}


				TDatabaseType[] collection = (TDatabaseType[])args.Result;
				if (collection == null) {
					this.Logger.Error(this.GetFriendlyName() + " Collection is null");
					return;
				}

				// An empty array still goes to ProcessRemoteItems and counts as an update if that
				// call succeeds.
				if (collection.IsEmpty()) {
					this.Logger.Info(this.GetFriendlyName() + " Collection is empty");
				}

				if (this.ProcessRemoteItems(collection)) {
					this._collectionLastUpdated = DateTime.UtcNow;
					this.OnUpdated();
				} else {
					args.Invalidate();
				}
			} catch (Exception e) {
				this.Logger.Error(e, "Database " + this.GetFriendlyName() + " - Update Failure!");
			}
		}


		/// <summary>
		/// Reads _collection without the staleness check of GetCollection. A missing key returns
		/// default, which is null for reference types.
		/// </summary>
		public TDatabaseType GetByKey(TKeyType key) {
			if (this._collection.TryGetValue(key, out TDatabaseType value)) {
				return value;
			}

			return default(TDatabaseType);
		}

		/// <summary>
		/// Handler exceptions are logged, so a failing subscriber cannot abort the update path.
		/// </summary>
		protected void OnUpdated() {
			try {
				EventHandler handler = this.Updated;
				handler?.Invoke(this, EventArgs.Empty);
			} catch (Exception e) {
				this.Logger.Error(e, "Failed to notify of " + this.GetType().Name + " update");
			}
		}

		/// <summary>
		/// Unlike OnUpdated, the sender is null and handler exceptions reach the caller.
		/// </summary>
		public void RaiseDatabaseLoaded() {
			EventHandler handler = this.DatabaseLoaded;
			handler?.Invoke(null, new EventArgs());
		}

		public abstract string GetFriendlyName();

		#endregion

		#region Helpers

		public abstract ServiceResponse<DateTime> GetServiceTimestamp();

		/// <summary>
		/// Returns null when the service response is null or unsuccessful.
		/// </summary>
		public DateTime? GetServiceLastUpdated() {
			ServiceResponse<DateTime> response = this.GetServiceTimestamp();
			if (response != null && response.Success) {
				return response.Response;
			}
			return null;
		}

		/// <summary>
		/// True only when the service timestamp is later than the subclass's GetLastUpdated. For
		/// example, local 09:00 against service 09:05 gives true. No service answer gives false.
		/// </summary>
		public bool IsCacheExpired() {
			DateTime lastUpdated = this.GetLastUpdated();
			DateTime? serviceUpdated = this.GetServiceLastUpdated();

			if (serviceUpdated == null) {
				return false;
			}

			return lastUpdated < serviceUpdated;
		}
		#endregion
	}
}
