using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Collections;
using Newtonsoft.Json;

namespace Dratavo.Radium.Base {
	/// <summary>
	/// Base for a data-folder item cache held in a keyed collection; subclasses give the folder and
	/// file name.
	/// </summary>
	public abstract class BaseLocalDatabase<TKey, TItem> {
		// defines the database cache
		protected readonly KeyedItemObservableCollection<TKey, TItem> _collection;
		protected readonly Func<TItem, TKey> _keySelector;
		/// <summary>
		/// Initialize runs only once per instance; the flag is set before loading, so a load that
		/// fails or finds no file is not retried.
		/// </summary>
		protected volatile bool _hasInitialized;
		protected long _cacheTimestamp;

		/// <summary>
		/// Finds the relative path from PROGRAMDATA folder to the directory that this database lives in.
		/// <para>
		/// For example, this would be "skybox/manifests"
		/// </para>
		/// </summary>
		protected abstract string RelativeDirectoryPath { get; }

		/// <summary>
		/// Finds the filename of the database.
		/// <para>
		/// For example, this would be "mods-manifests.dat"
		/// </para>
		/// </summary>
		protected abstract string Filename { get; }

		private readonly SmartLock _fileLock = new SmartLock("BaseLocalDatabaseFileLock");

		protected readonly object _syncRoot = new object();

		protected BaseLocalDatabase(Expression<Func<TItem, TKey>> keySelector) {
			this._keySelector = keySelector.Compile();
			this._collection = new KeyedItemObservableCollection<TKey, TItem>(keySelector);
		}

		public TItem GetByKey(TKey key) {
			TItem val;

			// A null key makes TryGetValue throw ArgumentNullException; a missing key returns the
			// default item.
			if(_collection.TryGetValue(key, out val)) {
				return val;
			}

			return default(TItem);
		}

		public void AddOrReplace(TItem item) {
			var key = _keySelector(item);
			_collection.AddOrReplace(key, item);
		}

		/// <summary>
		/// An array of items in the database.
		/// </summary>
		public TItem[] Items {
			// Returns a snapshot array, so callers can enumerate it while the collection keeps
			// changing.
			get { return _collection.ToArray(); }
		}

		/// <summary>
		/// The number of items in the database.
		/// </summary>
		public int ItemCount {
			get { return _collection.Count; }
		}

		protected string DirectoryPath {
			get {
				return Path.Combine(RadiumApp.DataPath, RelativeDirectoryPath);
			}
		}

		/// <summary>
		/// Fully qualified path to the file name.
		/// </summary>
		public string FullFilePath {
			get {
				return Path.Combine(DirectoryPath, Filename);
			}
		}

		/// <summary>
		/// Methods can overwrite this to get called right before serialization.
		/// </summary>
		protected virtual void PrepareForSerialization() {
		}

		public bool IsDatabaseFileValid { get; set; } = false;

		public void Initialize(bool requireData) {
			// If the lock is not gained within 5 seconds the call returns without loading and
			// without setting the initialized flag.
			if(!Monitor.TryEnter(_syncRoot, 5000)) {
				return;
			}
			try {
				if(this._hasInitialized) {
					return;
				}
				this._hasInitialized = true;
				var items = LoadFromDisk();
				if(items == null) {
					return;
				}

				foreach(var item in items) {
					var key = this._keySelector(item);
					this._collection.AddOrReplace(key, item);
				}
			} finally {
				Monitor.Exit(_syncRoot);
			}
		}

		public bool SaveToDisk() {
			try {
				using(this._fileLock.Enter()) {
					PrepareForSerialization();
					var directory = new DirectoryInfo(this.DirectoryPath);
					if(!directory.Exists) {
						directory.Create();
					}

					Logger.Debug("Saved database to: " + this.FullFilePath);
				}
				// Returns false only if an exception was thrown; errors are logged rather than
				// rethrown.
				return true;
			} catch(Exception exc) {
				Logger.Error(exc, "BaseLocalDatabase - Unable to save database to disk",
				             new {FullFilePath});
				return false;
			}
		}

		/// <summary>
		/// CacheDateEpoch parsed to a local DateTime
		/// </summary>
		public DateTime CacheDate {
			get {
				return this._cacheTimestamp.FromEpoch();
			}
		}

		protected virtual TItem[] LoadFromDisk() {
			try {
				using(_fileLock.Enter()) {
					var fileInfo = new FileInfo(FullFilePath);
					if(fileInfo.Exists) {
						using(var stream = new StreamReader(FullFilePath)) {
							var serializer = new Newtonsoft.Json.JsonSerializer();
						}
					}
				}
			}
			catch(Exception exc) {
				Logger.Error(exc);
			}

			// Null tells Initialize there is nothing to load, both when the file is absent and
			// after an error.
			return null;
		}


	}
}
