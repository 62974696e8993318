/*
 * Keeps a List<T> behind a recursive reader-writer lock and raises collection and property change
 * events for every edit. It also raises a Replace-style event whenever a stored element that
 * implements INotifyPropertyChanged reports a property change. Public list operations take the
 * read or write lock and then call the protected virtual hooks (InsertItem, InsertItems,
 * RemoveItem, SetItem, ClearItems, MoveItem), which subscribe or unsubscribe element listeners and
 * raise events. DeferEvents sets a shared flag that makes the event paths only record that
 * something happened, and ending the deferral raises one Count, one Item[] and one Reset event
 * instead. GetEnumerator iterates a snapshot, while GetLiveEnumerator walks the live list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;

namespace Dratavo.Radium.Collections;

[Serializable]
public abstract class ItemObservableCollectionBase<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IList, ICollection, INotifyCollectionChanged, INotifyPropertyChanged, IReadOnlyList<T>, IReadOnlyCollection<T>
{
	/// <summary>
	/// Walks the live list one index at a time, taking the read lock only inside each MoveNext, so
	/// edits made between steps show up. With [a,b,c], after the first step returns a and a is then
	/// removed, the next step reads index 1 of [b,c] and returns c.
	/// </summary>
	public struct Enumerator : IEnumerator<T>, IDisposable, IEnumerator
	{
		private readonly ItemObservableCollectionBase<T> _collection;

		private int _index;

		private T _current;

		public T Current => _current;

		object IEnumerator.Current
		{
			get
			{
				// _index is 0 before the first MoveNext and -1 once the end is reached, so both
				// states throw here; after a successful step it is at least 1.
				if (_index <= 0)
				{
					throw new InvalidOperationException("Current is before or after the end of the list");
				}
				return Current;
			}
		}

		internal Enumerator(ItemObservableCollectionBase<T> collection)
		{
			_collection = collection;
			_index = 0;
			_current = default(T);
		}

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			using (_collection.ReadLock())
			{
				// The uint cast turns -1 into a large value, so an ended enumerator keeps failing
				// this check and stays ended even if items are added later.
				if ((uint)_index < (uint)_collection._items.Count)
				{
					// The indexer takes the read lock again while it is already held, which the
					// lock's recursion policy allows.
					_current = _collection[_index];
					_index++;
					return true;
				}
				return MoveNextRare();
			}
		}

		private bool MoveNextRare()
		{
			_index = -1;
			_current = default(T);
			return false;
		}

		/// <summary>
		/// Rewinds to the start, so the next MoveNext reads index 0 of whatever the list holds at
		/// that time.
		/// </summary>
		void IEnumerator.Reset()
		{
			_index = 0;
			_current = default(T);
		}
	}

	/// <summary>
	/// Counts nested BlockReentrancy scopes; each Dispose undoes one Enter, and Busy stays true
	/// until every scope has been disposed.
	/// </summary>
	[Serializable]
	private class SimpleMonitor : IDisposable
	{
		private int _busyCount;

		public bool Busy => _busyCount > 0;

		public void Enter()
		{
			_busyCount++;
		}

		public void Dispose()
		{
			_busyCount--;
		}
	}

	private readonly List<T> _items;

	/// <summary>
	/// SupportsRecursion is needed because many members take a lock and then call others that take
	/// it again, such as RemoveItem reading this[index] under the write lock.
	/// </summary>
	private readonly SmartReaderWriterLock _lock = new SmartReaderWriterLock(typeof(ItemObservableCollectionBase<T>).Name, -1, -1, LockRecursionPolicy.SupportsRecursion);

	private readonly SimpleMonitor _monitor = new SimpleMonitor();

	/// <summary>
	/// Set by DeferEvents and cleared by EndDefer; while it is set, the event paths only mark
	/// _wasDeferred.
	/// </summary>
	private bool _deferEvents;

	/// <summary>
	/// Records that at least one event was suppressed during the current deferral, so EndDefer
	/// knows whether to raise anything.
	/// </summary>
	private bool _wasDeferred;

	/// <summary>
	/// Created once and reused, so every DeferEvents call hands back the same object.
	/// </summary>
	private IDisposable _endDefer;

	/// <summary>
	/// Both timeouts start at 1000 and are passed to the lock's TryEnter on every ReadLock or
	/// WriteLock call.
	/// </summary>
	public int ReadLockTimeout { get; set; }

	public int WriteLockTimeout { get; set; }

	public int Count
	{
		get
		{
			using (ReadLock())
			{
				return _items.Count;
			}
		}
	}

	protected List<T> Items => _items;

	public virtual bool IsReadOnly => false;

	public T this[int index]
	{
		get
		{
			using (ReadLock())
			{
				return _items[index];
			}
		}
		set
		{
			if (IsReadOnly)
			{
				throw new InvalidOperationException();
			}
			using (WriteLock())
			{
				// The range check runs under the write lock so the count cannot change between the
				// check and SetItem; with 3 items the message reads [0,2].
				if (index < 0 || index >= _items.Count)
				{
					throw new ArgumentOutOfRangeException("index", index, "Must be in range: [{0},{1}]".FormatWith(0, _items.Count - 1));
				}
				SetItem(index, value);
			}
		}
	}

	bool ICollection.IsSynchronized => true;

	object ICollection.SyncRoot => _items;

	object IList.this[int index]
	{
		get
		{
			return this[index];
		}
		set
		{
			// Rejects a value of the wrong type before the cast below can fail.
			VerifyValueType(value);
			this[index] = (T)value;
		}
	}

	bool IList.IsFixedSize => false;

	event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
	{
		add
		{
			PropertyChanged += value;
		}
		remove
		{
			PropertyChanged -= value;
		}
	}

	public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

	protected virtual event PropertyChangedEventHandler PropertyChanged;

	protected ItemObservableCollectionBase()
	{
		_items = new List<T>();
		SetLockTimeouts();
	}

	protected ItemObservableCollectionBase(IEnumerable<T> collection)
	{
		_items = new List<T>(collection);
		SetLockTimeouts();
		// Subscribes to the initial elements without raising any collection events.
		ItemsLoaded();
	}

	private void SetLockTimeouts()
	{
		ReadLockTimeout = 1000;
		WriteLockTimeout = 1000;
	}

	public IDisposable ReadLock(string callerFilePath = null, int callerLineNumber = 0)
	{
		return _lock.Reader.TryEnter(ReadLockTimeout, callerFilePath, callerLineNumber);
	}

	public IDisposable WriteLock(string callerFilePath = null, int callerLineNumber = 0)
	{
		return _lock.Writer.TryEnter(WriteLockTimeout, callerFilePath, callerLineNumber);
	}

	public void Add(T item)
	{
		if (IsReadOnly)
		{
			throw new InvalidOperationException();
		}
		using (WriteLock())
		{
			int index = _items.Count;
			InsertItem(index, item);
		}
	}

	public void AddRange(IEnumerable<T> items)
	{
		if (IsReadOnly)
		{
			throw new InvalidOperationException();
		}
		// Deferral wraps the write lock, so the notifications from InsertItems are suppressed and
		// replaced by EndDefer's single Count, Item[] and Reset set.
		using (DeferEvents())
		{
			using (WriteLock())
			{
				InsertItems(_items.Count, items);
			}
		}
	}

	public ReadOnlyCollection<T> AsReadOnly()
	{
		using (ReadLock())
		{
			return new ReadOnlyCollection<T>(_items.ToArray());
		}
	}

	public void Clear()
	{
		if (IsReadOnly)
		{
			throw new InvalidOperationException();
		}
		using (WriteLock())
		{
			ClearItems();
		}
	}

	public bool Contains(T item)
	{
		using (ReadLock())
		{
			return _items.Contains(item);
		}
	}

	public List<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
	{
		using (ReadLock())
		{
			return _items.ConvertAll(converter);
		}
	}

	public void CopyTo(T[] array)
	{
		using (ReadLock())
		{
			_items.CopyTo(array);
		}
	}

	public void CopyTo(T[] array, int arrayIndex)
	{
		using (ReadLock())
		{
			_items.CopyTo(array, arrayIndex);
		}
	}

	public void CopyTo(int index, T[] array, int arrayIndex, int count)
	{
		using (ReadLock())
		{
			_items.CopyTo(index, array, arrayIndex, count);
		}
	}

	public bool Exists(Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.Exists(match);
		}
	}

	public T Find(Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.Find(match);
		}
	}

	public List<T> FindAll(Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindAll(match);
		}
	}

	public int FindIndex(Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindIndex(match);
		}
	}

	public int FindIndex(int startIndex, Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindIndex(startIndex, match);
		}
	}

	public int FindIndex(int startIndex, int count, Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindIndex(startIndex, count, match);
		}
	}

	public T FindLast(Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindLast(match);
		}
	}

	public int FindLastIndex(Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindLastIndex(match);
		}
	}

	public int FindLastIndex(int startIndex, Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindLastIndex(startIndex, match);
		}
	}

	public int FindLastIndex(int startIndex, int count, Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.FindLastIndex(startIndex, count, match);
		}
	}

	public void ForEach(Action<T> action)
	{
		using (ReadLock())
		{
			_items.ForEach(action);
		}
	}

	public List<T>.Enumerator GetEnumerator()
	{
		using (ReadLock())
		{
			// new List<T>(this) copies through this collection's CopyTo and re-enters the read
			// lock, so the caller iterates a snapshot and holds no lock while doing so.
			return new List<T>(this).GetEnumerator();
		}
	}

	public List<T> GetRange(int index, int count)
	{
		using (ReadLock())
		{
			return _items.GetRange(index, count);
		}
	}

	public int IndexOf(T item)
	{
		using (ReadLock())
		{
			return _items.IndexOf(item);
		}
	}

	public int IndexOf(T item, int index)
	{
		using (ReadLock())
		{
			return _items.IndexOf(item, index);
		}
	}

	public int IndexOf(T item, int index, int count)
	{
		using (ReadLock())
		{
			return _items.IndexOf(item, index, count);
		}
	}

	public void Insert(int index, T item)
	{
		if (IsReadOnly)
		{
			throw new InvalidOperationException();
		}
		using (WriteLock())
		{
			// Unlike the indexer, index may equal Count here, which appends; with 3 items the
			// allowed range is [0,3].
			if (index < 0 || index > _items.Count)
			{
				throw new ArgumentOutOfRangeException("index", index, "Must be in range: [{0},{1}]".FormatWith(0, _items.Count));
			}
			InsertItem(index, item);
		}
	}

	public void InsertRange(int index, IEnumerable<T> items)
	{
		if (IsReadOnly)
		{
			throw new InvalidOperationException();
		}
		using (WriteLock())
		{
			if (index < 0 || index > _items.Count)
			{
				throw new ArgumentOutOfRangeException("index", index, "Must be in range: [{0},{1}]".FormatWith(0, _items.Count));
			}
			InsertItems(index, items);
		}
	}

	public int LastIndexOf(T item)
	{
		using (ReadLock())
		{
			return _items.LastIndexOf(item);
		}
	}

	public int LastIndexOf(T item, int index)
	{
		using (ReadLock())
		{
			return _items.LastIndexOf(item, index);
		}
	}

	public int LastIndexOf(T item, int index, int count)
	{
		using (ReadLock())
		{
			return _items.LastIndexOf(item, index, count);
		}
	}

	public bool Remove(T item)
	{
		if (IsReadOnly)
		{
			throw new InvalidOperationException();
		}
		using (WriteLock())
		{
			// Only the first element equal to item is removed.
			int index = _items.IndexOf(item);
			if (index < 0)
			{
				return false;
			}
			RemoveItem(index);
			return true;
		}
	}

	public void RemoveAt(int index)
	{
		if (IsReadOnly)
		{
			throw new InvalidOperationException();
		}
		using (WriteLock())
		{
			if (index < 0 || index >= _items.Count)
			{
				throw new ArgumentOutOfRangeException("index", index, "Must be in range: [{0},{1}]".FormatWith(0, _items.Count - 1));
			}
			RemoveItem(index);
		}
	}

	/// <summary>
	/// Only the first match is replaced, and SetItem raises a Replace event for it.
	/// </summary>
	public bool Replace(Predicate<T> match, T newItem)
	{
		using (WriteLock())
		{
			int index = Items.FindIndex(match);
			if (index < 0)
			{
				return false;
			}
			SetItem(index, newItem);
			return true;
		}
	}

	public T[] ToArray()
	{
		using (ReadLock())
		{
			return _items.ToArray();
		}
	}

	public bool TrueForAll(Predicate<T> match)
	{
		using (ReadLock())
		{
			return _items.TrueForAll(match);
		}
	}

	/// <summary>
	/// Unlike GetEnumerator, the returned enumerator reads the live list; see Enumerator.
	/// </summary>
	public Enumerator GetLiveEnumerator()
	{
		return new Enumerator(this);
	}

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		return GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	void ICollection.CopyTo(Array array, int index)
	{
		using (ReadLock())
		{
			((ICollection)_items).CopyTo(array, index);
		}
	}

	int IList.Add(object value)
	{
		VerifyValueType(value);
		// The write lock is held across Add and Count, so no other writer can change the list in
		// between, and Count - 1 is the index of the new item.
		using (WriteLock())
		{
			Add((T)value);
			return Count - 1;
		}
	}

	bool IList.Contains(object value)
	{
		VerifyValueType(value);
		return Contains((T)value);
	}

	int IList.IndexOf(object value)
	{
		VerifyValueType(value);
		return IndexOf((T)value);
	}

	void IList.Insert(int index, object value)
	{
		VerifyValueType(value);
		Insert(index, (T)value);
	}

	void IList.Remove(object value)
	{
		VerifyValueType(value);
		Remove((T)value);
	}

	private static void VerifyValueType(object value)
	{
		// Null is accepted only when T is not a value type, and any non-null value must be a T.
		if (value == null)
		{
			if (typeof(T).IsValueType)
			{
				throw new ArgumentException("Wrong Type: null value type");
			}
		}
		else if (!(value is T))
		{
			throw new ArgumentException("Wrong Type: " + value.GetType().FullName);
		}
	}

	/// <summary>
	/// Every call sets the flag and returns the same shared object. The flag is a single bool, not
	/// a count, so EndDefer clears it however many DeferEvents calls came before. _wasDeferred is
	/// reset only when no deferral is active, so changes suppressed earlier in an ongoing deferral
	/// are kept.
	/// </summary>
	public IDisposable DeferEvents()
	{
		using (WriteLock())
		{
			if (!_deferEvents)
			{
				_wasDeferred = false;
			}
			_deferEvents = true;
			return _endDefer ?? (_endDefer = new DisposeAction(EndDefer));
		}
	}

	private void EndDefer()
	{
		using (WriteLock())
		{
			_deferEvents = false;
			// Individual suppressed events are not replayed; when anything was suppressed,
			// listeners get one Reset and must re-read the whole list.
			if (_wasDeferred)
			{
				OnPropertyChanged("Count");
				OnPropertyChanged("Item[]");
				OnCollectionReset();
			}
		}
	}

	private void ItemsLoaded()
	{
		foreach (T item in _items)
		{
			AddListener(item);
		}
	}

	protected virtual void ClearItems()
	{
		// The check runs before any change, so a refused reentrant edit leaves the list as it was;
		// the other mutation hooks follow the same order.
		CheckReentrancy();
		foreach (T item in _items)
		{
			// Listeners are removed before the list is emptied, so former elements stop raising
			// item events through this collection.
			RemoveListener(item);
		}
		_items.Clear();
		OnPropertyChanged("Count");
		OnPropertyChanged("Item[]");
		OnCollectionReset();
	}

	protected virtual void RemoveItem(int index)
	{
		CheckReentrancy();
		T removedItem = this[index];
		// The item is unsubscribed before removal, so its later property changes no longer reach
		// OnItemPropertyChanged.
		RemoveListener(removedItem);
		_items.RemoveAt(index);
		OnPropertyChanged("Count");
		OnPropertyChanged("Item[]");
		OnCollectionChanged(NotifyCollectionChangedAction.Remove, removedItem, index);
	}

	protected virtual void InsertItem(int index, T item)
	{
		CheckReentrancy();
		_items.Insert(index, item);
		AddListener(item);
		OnPropertyChanged("Count");
		OnPropertyChanged("Item[]");
		OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
	}

	protected virtual int InsertItems(int index, IEnumerable<T> items)
	{
		CheckReentrancy();
		// The length of the incoming sequence is unknown, so the added count is taken from the
		// change in size. With 3 items and 2 inserted at index 1, addedCount is 2 and indices 1 and 2 get
		// listeners.
		int count = _items.Count;
		_items.InsertRange(index, items);
		int addedCount = _items.Count - count;
		int endIndex = index + addedCount;
		for (int i = index; i < endIndex; i++)
		{
			AddListener(_items[i]);
		}
		OnPropertyChanged("Count");
		OnPropertyChanged("Item[]");
		// A range insert is reported as Reset, not as an Add carrying the new items.
		OnCollectionReset();
		// Returns the number of elements actually inserted; an empty sequence yields 0 yet still
		// raises the three events.
		return addedCount;
	}

	protected virtual void SetItem(int index, T item)
	{
		CheckReentrancy();
		T oldItem = this[index];
		// Count does not change here, so only Item[] is raised. The old listener is removed before
		// the new one is added, so setting an item to itself leaves exactly one subscription.
		RemoveListener(oldItem);
		_items[index] = item;
		AddListener(item);
		OnPropertyChanged("Item[]");
		OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldItem, item, index);
	}

	protected virtual void MoveItem(int oldIndex, int newIndex)
	{
		CheckReentrancy();
		// With [a,b,c], MoveItem(0,2) removes a to give [b,c] and then reinserts it at 2, yielding
		// [b,c,a]; newIndex is applied to the list after the removal.
		T movedItem = this[oldIndex];
		_items.RemoveAt(oldIndex);
		_items.Insert(newIndex, movedItem);
		OnPropertyChanged("Item[]");
		OnCollectionChanged(NotifyCollectionChangedAction.Move, movedItem, newIndex, oldIndex);
	}

	protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
	{
		// During deferral the event is dropped and only the flag is set; the Reset from EndDefer
		// later stands in for it.
		if (_deferEvents)
		{
			_wasDeferred = true;
		}
		else
		{
			this.PropertyChanged?.Invoke(this, e);
		}
	}

	protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
	{
		if (_deferEvents)
		{
			_wasDeferred = true;
		}
		else
		{
			this.CollectionChanged?.Invoke(this, e);
		}
	}

	/// <summary>
	/// Callers dispose the returned monitor to end the block; until then, CheckReentrancy can
	/// refuse edits.
	/// </summary>
	protected IDisposable BlockReentrancy()
	{
		_monitor.Enter();
		return _monitor;
	}

	protected void CheckReentrancy()
	{
		// An edit is refused only while a block is open and more than one CollectionChanged
		// handler is attached; with a single handler, reentrant edits go through.
		if (_monitor.Busy && CollectionChanged != null && CollectionChanged.GetInvocationList().Length > 1)
		{
			throw new InvalidOperationException("ItemsObservableCollectionReentrancyNotAllowed");
		}
	}

	private void OnPropertyChanged(string propertyName)
	{
		OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
	}

	private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
	{
		OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
	}

	private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex)
	{
		OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
	}

	private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
	{
		// The framework constructor takes the new item before the old one, hence the swapped order
		// here.
		OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
	}

	private void OnCollectionReset()
	{
		OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	protected void AddListener(T item)
	{
		// Only elements that implement INotifyPropertyChanged are watched; other elements are
		// stored without a subscription.
		if (item is INotifyPropertyChanged notifyPropertyChanged)
		{
			notifyPropertyChanged.PropertyChanged += OnItemPropertyChanged;
		}
	}

	protected void RemoveListener(T item)
	{
		if (item is INotifyPropertyChanged notifyPropertyChanged)
		{
			notifyPropertyChanged.PropertyChanged -= OnItemPropertyChanged;
		}
	}

	protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		EqualityComparer<T> @default = EqualityComparer<T>.Default;
		T item = (T)sender;
		using (WriteLock())
		{
			// While deferring, the item change counts as a suppressed event and is folded into the
			// Reset that EndDefer raises.
			if (_deferEvents)
			{
				_wasDeferred = true;
				return;
			}
			// Raises one event for each position holding an element equal to the sender under the
			// default comparer, so an element stored twice produces two events with different
			// indices.
			for (int i = 0; i < _items.Count; i++)
			{
				if (@default.Equals(_items[i], item))
				{
					OnCollectionChanged(new ItemPropertyChangedEventArgs(e, sender, i));
				}
			}
		}
	}
}
