/*
 * An observable list that also indexes items by a key read from each item, so lookups by key go
 * through a dictionary instead of a scan. _keys mirrors Items position by position, and
 * _dictionary maps each key to its position; the insert, remove, set and clear overrides update
 * both so they stay in step with Items. When CheckForKeyChanges is on, lookups check that the
 * cached key still matches the item's current key and rebuild the index when an item's key changed
 * in place, which is why key reads then take the write lock. Public keyed operations run their
 * lookups and changes under the base class's read or write lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Dratavo.Common.Extensions;
using Newtonsoft.Json;

namespace Dratavo.Radium.Collections {
	[Serializable]
	public class KeyedItemObservableCollection<TKey, TItem> : ItemObservableCollection<TItem>, IKeyed, IKeyed<TKey, TItem> {
		// Fields...
		private readonly PropertyInfo _keyProperty;
		/// <summary>
		/// Compiled once from the constructor's expression and used for every key read.
		/// </summary>
		private readonly Func<TItem, TKey> _keySelector;
		/// <summary>
		/// Holds the key each item had when it was indexed, at the item's position, so RemoveItem
		/// and SetItem can find the dictionary entry even after the item's key has changed.
		/// </summary>
		private readonly List<TKey> _keys;
		/// <summary>
		/// Maps each key to its index in Items, using the comparer passed to the constructor or the
		/// default comparer when that is null.
		/// </summary>
		private readonly Dictionary<TKey, int> _dictionary;

		// Properties...
		public MemberInfo KeyProperty { get { return this._keyProperty; } }

		/// <summary>
		/// Indicates if <see cref="IndexOf"/> should check for key changes whenever it is called.<para/>
		/// This has a performance cost, so should only be enabled if needed.
		/// </summary>
		public bool CheckForKeyChanges { get; set; }

		/// <summary>
		/// Gets the equality comparer that is used to determine equality of keys.
		/// </summary>
		public IEqualityComparer<TKey> Comparer { get { return this._dictionary.Comparer; } }

		/// <summary>
		/// Gets a function used to retrieve the key of a given element.
		/// </summary>
		public Func<TItem, TKey> KeySelector { get { return this._keySelector; } }

		/// <summary>
		/// Gets or sets the element with the specified key.
		/// </summary>
		/// <exception cref="KeyNotFoundException">The property is retrieved and key does not exist in the collection.</exception>
		public TItem this[TKey key] {
			get {
				if(key == null) {
					throw new ArgumentNullException("key");
				}
				// With CheckForKeyChanges on, IndexOf may rebuild the index, so even a read needs
				// the write lock.
				using(this.CheckForKeyChanges ? this.WriteLock() : this.ReadLock()) {
					var index = this.IndexOf(key);
					if(index < 0) {
						throw new KeyNotFoundException();
					}
					return this.Items[index];
				}
			}
			set {
				if(key == null) {
					throw new ArgumentNullException("key");
				}
				using(this.WriteLock()) {
					var index = this.IndexOf(key);
					if(index < 0) {
						// A missing key appends the value under the value's own key, not under the
						// indexer argument.
						this.Add(value);
					} else {
						this.SetItem(index, value);
					}
				}
			}
		}

		// Constructors...
		public KeyedItemObservableCollection(Expression<Func<TItem, TKey>> keySelector, IEqualityComparer<TKey> comparer = null) { // key context
			if(keySelector == null) {
				throw new ArgumentNullException("keySelector");
			}
			// The as cast leaves this null when the member found is not a property.
			this._keyProperty = keySelector.GetMemberInfo() as PropertyInfo;
			this._keySelector = keySelector.Compile();
			this._keys = new List<TKey>();
			this._dictionary = new Dictionary<TKey, int>(comparer);
		}

		public KeyedItemObservableCollection(Expression<Func<TItem, TKey>> keySelector, IEnumerable<TItem> collection, IEqualityComparer<TKey> comparer = null, bool deduplicateItems = false) // copy key context
		: base(collection) {
			if(keySelector == null) {
				throw new ArgumentNullException("keySelector");
			}
			this._keyProperty = keySelector.GetMemberInfo() as PropertyInfo;
			this._keySelector = keySelector.Compile();
			this._keys = new List<TKey>(this.Items.Capacity);
			this._dictionary = new Dictionary<TKey, int>(comparer);
			// Indexes the copied items. Without deduplication, a repeated key makes Dictionary.Add
			// throw. With it, the first item keeps the key, and later items stay in Items but are
			// not added to the dictionary.
			this.UpdateItemKeys(deduplicateItems);
		}

		public TKey GetKey(TItem item) {
			// A null item gives the default key without calling the selector.
			return item == null ? default(TKey) : this._keySelector(item);
		}

		public object GetKey(object item) {
			// Anything that is not a TItem, including null, gives null.
			return item is TItem ? this._keySelector((TItem)item) : (object)null;
		}

		public TItem AddOrUpdate(TKey key, TItem item, Func<TKey, TItem, TItem> updateItemFactory) {
			bool wasAdded;
			return this.AddOrUpdate(key, k => item, updateItemFactory, out wasAdded);
		}

		public TItem AddOrUpdate(TKey key, TItem item, Func<TKey, TItem, TItem> updateItemFactory, out bool wasAdded) {
			return this.AddOrUpdate(key, k => item, updateItemFactory, out wasAdded);
		}

		public TItem AddOrUpdate(TKey key, Func<TKey, TItem> addItemFactory, Func<TKey, TItem, TItem> updateItemFactory) {
			bool wasAdded;
			return this.AddOrUpdate(key, addItemFactory, updateItemFactory, out wasAdded);
		}

		public TItem AddOrUpdate(TKey key, Func<TKey, TItem> addItemFactory, Func<TKey, TItem, TItem> updateItemFactory, out bool wasAdded) {
			// Calls the inherited index-based overload, binding the key into the locator and both
			// factories.
			return this.AddOrUpdate(
				() => this.IndexOf(key),
				() => addItemFactory(key),
				item => updateItemFactory(key, item),
				out wasAdded);
		}

		public TItem AddOrUpdate(TKey key, TItem item, Action<TItem> updateItemAction) {
			bool wasAdded;
			return this.AddOrUpdate(key, k => item, updateItemAction, out wasAdded);
		}

		public TItem AddOrUpdate(TKey key, TItem item, Action<TItem> updateItemAction, out bool wasAdded) {
			return this.AddOrUpdate(key, k => item, updateItemAction, out wasAdded);
		}

		public TItem AddOrUpdate(TKey key, Func<TKey, TItem> addItemFactory, Action<TItem> updateItemAction) {
			bool wasAdded;
			return this.AddOrUpdate(key, addItemFactory, updateItemAction, out wasAdded);
		}

		public TItem AddOrUpdate(TKey key, Func<TKey, TItem> addItemFactory, Action<TItem> updateItemAction, out bool wasAdded) {
			return base.AddOrUpdate(
				() => this.IndexOf(key),
				() => addItemFactory(key),
				updateItemAction,
				out wasAdded);
		}

		public TItem GetOrAdd(TKey key, TItem item) {
			bool wasAdded;
			return this.GetOrAdd(key, k => item, out wasAdded);
		}

		public TItem GetOrAdd(TKey key, TItem item, out bool wasAdded) {
			return this.GetOrAdd(key, k => item, out wasAdded);
		}

		public TItem GetOrAdd(TKey key, Func<TKey, TItem> itemFactory) {
			bool wasAdded;
			return this.GetOrAdd(key, itemFactory, out wasAdded);
		}

		public TItem GetOrAdd(TKey key, Func<TKey, TItem> itemFactory, out bool wasAdded) {
			if(key == null) {
				throw new ArgumentNullException("key");
			}
			if(itemFactory == null) {
				throw new ArgumentNullException("itemFactory");
			}
			using(this.WriteLock()) {
				TItem item;
				// The check and the add run under one write lock, so no other writer can add the
				// same key in between; the factory runs only when the key is missing.
				wasAdded = !this.TryGetValue(key, out item);
				if(wasAdded) {
					this.Add(item = itemFactory(key));
				}
				return item;
			}
		}

		public void AddOrReplace(TKey key, TItem item) {
			if(key == null) {
				throw new ArgumentNullException("key");
			}
			if(item == null) {
				throw new ArgumentNullException("item");
			}
			using(this.WriteLock()) {
				// The key argument matters only when the item's own key is already present: the
				// entry under the argument key is then replaced, and nothing changes if that key
				// is absent.
				if(!this.TryAdd(item)) {
					this.Replace(key, item);
				}
			}
		}

		public bool TryAdd(TItem item) {
			var key = this._keySelector(item);
			using(this.WriteLock()) {
				TItem oldItem;
				if(this.TryGetValue(key, out oldItem)) {
					return false;
				}
				this.Add(item);
				return true;
			}
		}

		public bool TryGetValue(TKey key, out TItem item) {
			if(key == null) {
				throw new ArgumentNullException("key");
			}
			// Takes the write lock for the same reason as the indexer getter.
			using(this.CheckForKeyChanges ? this.WriteLock() : this.ReadLock()) {
				var index = this.IndexOf(key);
				if(index < 0) {
					item = default(TItem);
					return false;
				}
				item = this.Items[index];
				return true;
			}
		}

		/// <summary>
		/// Inserts at the given position only when the item's key is free; InsertItem reindexes the
		/// items that shift up.
		/// </summary>
		public bool TryInsert(int index, TItem item) {
			var key = this._keySelector(item);
			using(this.WriteLock()) {
				TItem oldItem;
				if(this.TryGetValue(key, out oldItem)) {
					return false;
				}
				this.Insert(index, item);
				return true;
			}
		}

		public bool Remove(TKey key, out TItem item) {
			if(key == null) {
				throw new ArgumentNullException("key");
			}
			using(this.WriteLock()) {
				var index = this.IndexOf(key);
				if(index < 0) {
					item = default(TItem);
					return false;
				}
				item = this.Items[index];
				this.RemoveItem(index);
				return true;
			}
		}

		public bool TryUpdate(TKey key, TItem newItem, TItem comparisonValue) {
			using(this.WriteLock()) {
				var index = this.IndexOf(key);
				// object.Equals is used, so a type's Equals override applies and null matches
				// null.
				if(index < 0 || !Equals(this.Items[index], comparisonValue)) {
					return false;
				}
				this.SetItem(index, newItem);
				return true;
			}
		}

		public bool Replace(TKey key, TItem newItem) {
			using(this.WriteLock()) {
				var index = this.IndexOf(key);
				if(index < 0) {
					return false;
				}
				this.SetItem(index, newItem);
				return true;
			}
		}

		public bool Contains(TKey key) {
			if(key == null) {
				throw new ArgumentNullException("key");
			}
			using(this.CheckForKeyChanges ? this.WriteLock() : this.ReadLock()) {
				return this.IndexOf(key) >= 0;
			}
		}

		public bool Remove(TKey key) {
			if(key == null) {
				throw new ArgumentNullException("key");
			}
			using(this.WriteLock()) {
				var index = this.IndexOf(key);
				if(index < 0) {
					return false;
				}
				this.RemoveItem(index);
				return true;
			}
		}

		/// <summary>
		/// Re-raises an item's property change as a collection change carrying the item's index;
		/// when the key has changed and CheckForKeyChanges is off, the new key is not found and the
		/// index is -1.
		/// </summary>
		protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
			var item = (TItem)sender;
			var key = this._keySelector(item);
			using(this.WriteLock()) {
				var index = this.IndexOf(key);
				// raise event
				this.OnCollectionChanged(new ItemPropertyChangedEventArgs(e, sender, index));
			}
		}

		protected override void ClearItems() {
			this._dictionary.Clear();
			this._keys.Clear();
			base.ClearItems();
		}

		protected override void InsertItem(int index, TItem item) {
			int existingIndex;
			var newKey = this._keySelector(item);
			// An existing key is rejected, except when CheckForKeyChanges is on and the item
			// stored there now has a different key, because that entry is stale.
			if(this._dictionary.TryGetValue(newKey, out existingIndex) && (!this.CheckForKeyChanges || this.Comparer.Equals(newKey, this._keySelector(this.Items[existingIndex])))) {
				throw new ArgumentException("duplicate key");
			}
			// update items
			base.InsertItem(index, item);
			// update keys
			this._keys.Insert(index, default(TKey));
			// update indexes
			for(int i = index + 1; i < this._keys.Count; i++) {
				// Each later item moves up one position, so its index is rewritten; for example,
				// inserting at 1 into [a,b,c] maps b to 2 and c to 3. The placeholder at index is
				// skipped and is filled by InsertItemKey.
				this._dictionary[this._keys[i]] = i;
			}
			// update dictionary
			this.InsertItemKey(index);
		}

		protected override int InsertItems(int index, IEnumerable<TItem> items) {
			// update items
			var count = base.InsertItems(index, items);
			// First position after the inserted block.
			var nextIndex = index + count;
			// update keys
			this._keys.InsertRange(index, new TKey[count]);
			// update indexes
			for(int i = nextIndex; i < this._keys.Count; i++) {
				// Only keys after the block are reindexed here, so the placeholder slots in the
				// block never reach the dictionary.
				this._dictionary[this._keys[i]] = i;
			}
			// update dictionary
			for(int i = index; i < nextIndex; i++) {
				// The second argument counts down with each key placed; after the loop count is
				// zero, so the returned value is taken from the inserted range instead.
				this.InsertItemKey(i, count--);
			}
			return nextIndex - index;
		}

		/// <summary>
		/// The dictionary entry is removed by the key cached in _keys, which finds it even if the
		/// item's key has changed since. Later keys then shift down; for example, removing index 1
		/// from [a,b,c] maps c to 1.
		/// </summary>
		protected override void RemoveItem(int index) {
			// update items
			base.RemoveItem(index);
			// update dictionary
			this._dictionary.Remove(this._keys[index]);
			// update keys
			this._keys.RemoveAt(index);
			// update indexes
			for(int i = index; i < this._keys.Count; i++) {
				this._dictionary[this._keys[i]] = i;
			}
		}

		protected override void SetItem(int index, TItem item) {
			// update items
			base.SetItem(index, item);
			// update dictionary
			this._dictionary.Remove(this._keys[index]);
			// The old entry is dropped by its cached key, and the new item's key is recorded at
			// the same index; no other positions move.
			this.InsertItemKey(index);
		}

		/// <summary>
		/// Records the current key of the item at index in both _keys and _dictionary. Without
		/// CheckForKeyChanges, Dictionary.Add throws on a key that is already present. With it, a
		/// clash is a true duplicate only if the holder still has that key; otherwise this index
		/// takes the key and the loop moves the holder to its new key. For example, if item 0's key
		/// changed from a to b and an item with key a is inserted at 1, then a maps to 1 and b maps
		/// to 0.
		/// </summary>
		private void InsertItemKey(int index, int added = 1) {
			var key = this._keySelector(this.Items[index]);
			if(this.CheckForKeyChanges) {
				// check for duplicate key and update other key as needed...
				int oldIndex;
				while(this._dictionary.TryGetValue(key, out oldIndex)) {
					var otherKey = this._keySelector(this.Items[oldIndex]);
					if(this.Comparer.Equals(key, otherKey)) {
						throw new ArgumentException("duplicate key");
					}
					// swap
					this._keys[index] = key;
					this._dictionary[key] = index;
					key = otherKey;
					index = oldIndex;
				}
			}
			// add key
			this._keys[index] = key;
			this._dictionary.Add(key, index);
		}

		public int IndexOf(TKey key) {
			if(this.CheckForKeyChanges) {
				// Key is used as an index (for performance). (ie, the item might be updated
				// and it could now return the wrong item for a key). So check if the key
				// changed, and update the indexes if so...
				int index;
				// Fast path: the cached index is trusted only if the item there still produces
				// this key.
				if(this._dictionary.TryGetValue(key, out index) && this.Comparer.Equals(key, this._keySelector(this.Items[index]))) {
					return index;
				}
				// find index (recalculates the indexes)...
				this.UpdateItemKeys();
			}
			int itemIndex;
			// Returns -1 when the key is not indexed.
			return this._dictionary.TryGetValue(key, out itemIndex) ? itemIndex : -1;
		}

		/// <summary>
		/// Rebuilds both structures from scratch in item order, one full pass over Items.
		/// </summary>
		private void UpdateItemKeys(bool deduplicateItems = false) {
			this._keys.Clear();
			this._dictionary.Clear();
			for(int i = 0; i < this.Items.Count; i++) {
				var key = this._keySelector(this.Items[i]);
				this._keys.Add(key);
				// Without deduplication, a repeated key makes Dictionary.Add throw. With it, the
				// first occurrence keeps the entry, and later ones are recorded only in _keys.
				if((deduplicateItems && this._dictionary.ContainsKey(key)) == false) {
					this._dictionary.Add(key, i);
				}
			}
		}
	}
}
