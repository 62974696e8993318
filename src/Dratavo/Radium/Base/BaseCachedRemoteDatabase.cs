/*
 * Keeps a keyed, observable in-memory cache of items that is filled from a JSON file on disk and
 * refreshed from a remote feed through the base class's update task. Initialize loads the file
 * once and adds each item under the key from the compiled selector. When data is required it may
 * also start a remote update. A finished update reaches ProcessRemoteCollection, which accepts
 * only a feed newer than CacheTimestamp and passes its items to the subclass. SaveToDisk writes
 * the items together with CacheTimestamp, so a later load restores both. File reads and writes
 * share one lock, and Initialize is guarded separately by the sync root.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using Dratavo.AddOns;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Collections;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;

namespace Dratavo.Radium.Base
{
	/// <summary>
	/// TItem is the stored, keyed form and TRemoteItem is the element type of the feed's Data
	/// array; the subclass turns one into the other in ProcessRemoteItems.
	/// </summary>
	public abstract class BaseCachedRemoteDatabase<TKey, TItem, TRemoteItem, TCollection> : BaseJsonRemoteDatabase<TCollection> where TCollection : FeedFile<TRemoteItem>, new()
	{
		/// <summary>
		/// Holds the items by key; subclasses fill it in ProcessRemoteItems, and Items, ItemCount,
		/// GetByKey and SaveToDisk read from it.
		/// </summary>
		protected readonly KeyedItemObservableCollection<TKey, TItem> _collection;

		protected readonly Func<TItem, TKey> _keySelector;

		/// <summary>
		/// Serializes SaveToDisk and LoadFromDisk in this instance, so a write and a read of the
		/// file do not overlap.
		/// </summary>
		private readonly SmartLock _lock;

		/// <summary>
		/// Set once inside Initialize; after that, every later Initialize call does nothing.
		/// </summary>
		protected volatile bool _hasInitialized;

		protected readonly object _syncRoot;

		/// <summary>
		/// Timestamp of the data the cache holds, zero until a file or a feed supplies one;
		/// incoming feeds and the remote version are compared against it.
		/// </summary>
		private long _cacheTimestamp;

		public event EventHandler DatabaseLoaded;

		public event EventHandler DatabaseSaved;

		public event EventHandler Updated;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected BaseCachedRemoteDatabase(Expression<Func<TItem, TKey>> keySelector)
		{
			this._lock = new SmartLock("CachedRemoteDatabase", -1);
			this._syncRoot = new object();
			// Compiled once so Initialize can compute a key per item; the uncompiled expression
			// goes to the collection, which keys its own entries.
			this._keySelector = keySelector.Compile();
			this._collection = new KeyedItemObservableCollection<TKey, TItem>(keySelector, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TItem GetByKey(TKey key)
		{
			TItem tItem;
			// A missing key yields default(TItem), which is null for reference types.
			if (this._collection.TryGetValue(key, out tItem))
			{
				return tItem;
			}
			return default(TItem);
		}

		public DispatchedObservableCollection<TItem> Dispatched
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._collection.Dispatched;
			}
		}

		public TItem[] Items
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Returns a new array, so callers can enumerate it while the collection changes.
				return this._collection.ToArray();
			}
		}

		public int ItemCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._collection.Count;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool ProcessRemoteCollection(TCollection collection)
		{
			TRemoteItem[] data = collection.Data;
			// Equal timestamps count as old. With CacheTimestamp 100, a feed stamped 100 is
			// skipped and false is returned, which makes TaskOnCompleted invalidate the task.
			if (collection.Timestamp <= this.CacheTimestamp)
			{
				this._logger.Info("Skipping old cached people list", new
				{
					CollectionTimestamp = collection.Timestamp,
					CachedTimestamp = this.CacheTimestamp
				});
				return false;
			}
			// The timestamp is set before the items are processed, so it stays advanced even if
			// ProcessRemoteItems throws.
			this.CacheTimestamp = collection.Timestamp;
			this.ProcessRemoteItems(data);
			this.OnUpdated();
			return true;
		}

		protected abstract void ProcessRemoteItems(TRemoteItem[] items);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool IsCollectionValid(TCollection collection)
		{
			// An empty Data array is rejected as well, so an empty feed never reaches
			// ProcessRemoteCollection.
			return collection != null && collection.Data != null && collection.Data.Any<TRemoteItem>();
		}

		protected override bool CacheLocally
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override long GetLocalCacheTimestamp()
		{
			return this.CacheTimestamp;
		}

		protected string DirectoryPath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Path.Combine(RadiumApp.DataPath, this.RelativeDirectoryPath);
			}
		}

		protected abstract string RelativeDirectoryPath { get; }

		protected abstract string Filename { get; }

		protected virtual int DatabaseVersion
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Reads the Version that a fresh TCollection carries; the new() constraint allows
				// building one here.
				return new TCollection().Version;
			}
		}

		public string FullFilePath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Path.Combine(this.DirectoryPath, this.Filename);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void PrepareForSerialization()
		{
		}

		public bool IsDatabaseFileValid
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize(bool requireData, bool updateRemoteCache, bool runSynchronously = true)
		{
			// Waits at most 5000 ms for the sync root; on timeout the call returns without loading
			// or updating.
			if (!Monitor.TryEnter(this._syncRoot, 5000))
			{
				return;
			}
			try
			{
				if (!this._hasInitialized)
				{
					// Flagged before loading, so even a failed load or update is not retried by a
					// later Initialize call.
					this._hasInitialized = true;
					TItem[] array = this.LoadFromDisk();
					for (int i = 0; i < array.Length; i++)
					{
						TItem tItem = array[i];
						TKey key = this._keySelector(tItem);
						// AddOrReplace means a key repeated in the file keeps the last item read.
						this._collection.AddOrReplace(key, tItem);
					}
					// A remote update runs only when data is required and either a refresh was
					// asked for or nothing was loaded from disk; it is neither forced nor silent.
					if (requireData && (updateRemoteCache || this._collection == null || !this._collection.Any<TItem>()))
					{
						this.UpdateCache(false, runSynchronously, false);
					}
					// Raised even when no update ran, so listeners see the items loaded from disk.
					this.OnUpdated();
				}
			}
			finally
			{
				Monitor.Exit(this._syncRoot);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SaveToDisk()
		{
			bool result;
			try
			{
				using (this._lock.Enter(null, 183))
				{
					this.PrepareForSerialization();
					DirectoryInfo directoryInfo = new DirectoryInfo(this.DirectoryPath);
					if (!directoryInfo.Exists)
					{
						directoryInfo.Create();
					}
					// Snapshots the items and CacheTimestamp together; LoadFromDisk restores
					// CacheTimestamp from this same object.
					CachedCollection<TItem> value = new CachedCollection<TItem>(this._collection.ToArray(), this.CacheTimestamp);
					string text = JsonConvert.SerializeObject(value, Formatting.Indented);
					if (text.IsNullOrEmpty())
					{
						// This exception, like any IO error, is caught below: it is logged and
						// false is returned.
						throw new Exception("Could not serialize object");
					}
					File.WriteAllText(this.FullFilePath, text);
					this._logger.Debug("Saved to disk: " + this.FullFilePath, null);
				}
				// Raised after the lock is released, and only when the write succeeded.
				this.RaiseDatabaseSaved();
				result = true;
			}
			catch (Exception exception)
			{
				this._logger.Error(exception, "Could not save to disk", new
				{
					FilePath = this.FullFilePath
				});
				result = false;
			}
			return result;
		}

		protected long CacheTimestamp
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._cacheTimestamp;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Both property names are passed because CacheDate is computed from this value.
				base.SetField<long>(ref this._cacheTimestamp, value, new string[] { "CacheTimestamp", "CacheDate" });
			}
		}

		public DateTime CacheDate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.CacheTimestamp.FromEpoch();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual TItem[] LoadFromDisk()
		{
			CachedCollection<TItem> cachedCollection = null;
			try
			{
				using (this._lock.Enter(null, 234))
				{
					FileInfo fileInfo = new FileInfo(this.FullFilePath);
					// A missing file is not an error: nothing is read, DatabaseLoaded is still
					// raised, and an empty array is returned.
					if (fileInfo.Exists)
					{
						using (StreamReader streamReader = new StreamReader(this.FullFilePath))
						{
							JsonSerializer jsonSerializer = new JsonSerializer();
							cachedCollection = (CachedCollection<TItem>)jsonSerializer.Deserialize(streamReader, typeof(CachedCollection<TItem>));
							// Restoring the saved timestamp makes ProcessRemoteCollection skip
							// feeds that are no newer than the file.
							this.CacheTimestamp = cachedCollection.Timestmap;
						}
					}
				}
				this.RaiseDatabaseLoaded();
			}
			catch (Exception exception)
			{
				// Any read or parse failure is logged and yields an empty array, and
				// DatabaseLoaded is not raised in that case.
				this._logger.Error(exception, null, null);
			}
			if (cachedCollection != null)
			{
				return cachedCollection.Items;
			}
			return new TItem[0];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RaiseDatabaseLoaded()
		{
			EventHandler databaseLoaded = this.DatabaseLoaded;
			if (databaseLoaded != null)
			{
				// The sender is null here, unlike Updated, which passes this instance.
				databaseLoaded(null, new EventArgs());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RaiseDatabaseSaved()
		{
			EventHandler databaseSaved = this.DatabaseSaved;
			if (databaseSaved != null)
			{
				databaseSaved(null, new EventArgs());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void OnUpdated()
		{
			// Handler exceptions are logged and swallowed, so they cannot escape Initialize or the
			// update completion path.
			try
			{
				EventHandler updated = this.Updated;
				if (updated != null)
				{
					updated(this, EventArgs.Empty);
				}
			}
			catch (Exception exception)
			{
				this._logger.Error(exception, "Error calling " + base.GetType().Name + ".OnUpdated", null);
			}
		}
	}
}
