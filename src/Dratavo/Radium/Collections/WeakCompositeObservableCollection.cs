using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Dratavo.Bindings;

namespace Dratavo.Radium.Collections
{
	/// <summary>
	/// ObservableCollection intended for use with the model/viewmodel/view MVVM pattern.
	/// </summary>
	public class WeakCompositeObservableCollection<T> : IList<T>, System.Collections.IList, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged, INotifyItemPropertyChanged
	{
		private static readonly Action<WeakCompositeObservableCollection<T>, Object, ItemPropertyChangedEventArgs> ItemForwardMethod =
			UnboundDelegate.Create<WeakCompositeObservableCollection<T>, ItemPropertyChangedEventArgs>(col => col.OnForwardedItemPropertyChange);
		private static readonly Action<WeakCompositeObservableCollection<T>, Object, NotifyCollectionChangedEventArgs> CollectionForwardMethod =
			UnboundDelegate.Create<WeakCompositeObservableCollection<T>, NotifyCollectionChangedEventArgs>(col => col.OnForwardedCollectionChange);

		private readonly List<IReadOnlyList<T>> _collection;
		private readonly WeakDelegate<Object, ItemPropertyChangedEventArgs> _itemForwarder;
		private readonly WeakDelegate<Object, NotifyCollectionChangedEventArgs> _collectionForwarder;
		private Object _syncObject;

		/// <summary>
		/// Initializes a new instance of the WeakCompositeObservableCollection class.
		/// </summary>
		public WeakCompositeObservableCollection()
		{
		    _collection = new List<IReadOnlyList<T>>();

		    // The forwarders hold this instance only through a WeakDelegate, so inner lists that
		    // it subscribes to do not keep it alive.
		    _itemForwarder       = WeakDelegate.Create<WeakCompositeObservableCollection<T>, Object, ItemPropertyChangedEventArgs>(this, ItemForwardMethod);
		    _collectionForwarder = WeakDelegate.Create<WeakCompositeObservableCollection<T>, Object, NotifyCollectionChangedEventArgs>(this, CollectionForwardMethod);
		}

		#region private helper methods

		/// <summary>
		/// Adds a collection of T to this collection. Sets up event bindings.
		/// </summary>
		public void Add(IReadOnlyList<T> collection)
		{
			// Adding the same list twice would make every forwarded event fire once for each copy,
			// each time with a different offset.
			if (_collection.Contains(collection))
				throw new ArgumentException("The specified collection has already been added to the composite collection.", "collection");

			var notifyCollectionChanged = collection as INotifyCollectionChanged;
			if (notifyCollectionChanged != null) notifyCollectionChanged.CollectionChanged += _collectionForwarder.Invoke;

			var notifyItemPropertyChanged = collection as INotifyItemPropertyChanged;
			if (notifyItemPropertyChanged != null) notifyItemPropertyChanged.ItemPropertyChanged += _itemForwarder.Invoke;

			_collection.Add(collection);

			// The view gains items without single-item positions, so listeners get Count, the
			// indexer and a reset notice.
			OnPropertyChanged(CollectionHelper.PropertyCountChanged);
			OnPropertyChanged(CollectionHelper.PropertyIndexerChanged);
			OnCollectionChanged(CollectionHelper.CollectionChanged);
		}

		/// <summary>
		/// Uses the same offset walk as collection changes, comparing by reference against each
		/// inner list to find the sender.
		/// </summary>
		private void OnForwardedItemPropertyChange(Object sender, ItemPropertyChangedEventArgs e)
		{
			//	We need to keep track of our own offset, since Indices within an ItemPropertyChangedEvent assume they're an ObservableCollection. 
			var offset = 0;
			foreach (var innerCollection in _collection)
			{
				if (Object.ReferenceEquals(innerCollection, sender))
					OnInnerItemPropertyChanged(offset, e);
				offset += innerCollection.Count;
			}
		}

		/// <summary>
		/// Walks every inner list in order, adding each one's Count, so the forwarded change gets
		/// the index of its first item in the combined view. With lists of 3 and 5 items, a change
		/// from the second list at its index 2 is raised at 3 + 2 = 5. If the same list were
		/// present twice both copies would be raised, which is why Add rejects duplicates.
		/// </summary>
		private void OnForwardedCollectionChange(Object sender, NotifyCollectionChangedEventArgs e)
		{
			//	We need to keep track of our own offset, since Indices within a CollectionChangedEvent assume they're an ObservableCollection. 
			var offset = 0;
			foreach (var innerCollection in _collection)
			{
				if (Object.ReferenceEquals(innerCollection, sender))
					OnInnerCollectionChanged(offset, e);
				offset += innerCollection.Count;
			}
		}

		//	Collection Management

		private void OnInnerCollectionChanged(Int32 offset, NotifyCollectionChangedEventArgs e)
		{
			// A single-item change with known positions can be shifted and passed on. A reset,
			// several items at once, or an index below zero cannot be placed in the combined view,
			// so a plain reset notice is raised in its place.
			var doFullReset = (e.Action == NotifyCollectionChangedAction.Reset)
			               || ((e.OldItems != null) && (e.OldItems.Count > 1 || e.OldStartingIndex < 0))
			               || ((e.NewItems != null) && (e.NewItems.Count > 1 || e.NewStartingIndex < 0));

			//	We don't know all of the ways this property might change, so we'll treat it
			//	as volatile: All calls within this function to OnPropertyChanged(Properties.Count)
			//	are unnecessary (and potentially breaking to some potential UI virtualization),
			//	but were retained for now to guard against some code paths that may not be
			//	exercised by our current test suite.
			
			if (doFullReset)
			{
				OnPropertyChanged(CollectionHelper.PropertyCountChanged);
				OnPropertyChanged(CollectionHelper.PropertyIndexerChanged);
				OnCollectionChanged(CollectionHelper.CollectionChanged);
			}
			else
			{
				// Count is announced only when the inner change altered the number of items; a
				// replace or move leaves it as it was.
				if (CollectionHelper.CountDelta(e) != 0) OnPropertyChanged(CollectionHelper.PropertyCountChanged);
				OnPropertyChanged(CollectionHelper.PropertyIndexerChanged);
				OnCollectionChanged(CollectionHelper.Offset(e, offset));
			}
		}

		private void OnInnerItemPropertyChanged(Int32 offset, ItemPropertyChangedEventArgs e)
		{
			var newEventArgs = CollectionHelper.Offset(e, offset);
			// When no one is listening, the method returns early and IsLiveProperty is never
			// copied back.
			var handler = ItemPropertyChanged;
			if (handler == null)
				return;

			handler(this, newEventArgs);

			// Copies IsLiveProperty back from the shifted arguments onto the original ones, so the
			// inner list that raised the event sees what a handler here set.
			if (newEventArgs.IsLiveProperty)
				e.IsLiveProperty = true;
		}

		#endregion

		#region IList methods

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Items are listed in the order the inner lists were added, and each list's items keep
			// their own order.
			return _collection.SelectMany(c => c).GetEnumerator();
		}

		void System.Collections.ICollection.CopyTo(Array array, Int32 index)
		{
			((ICollection<T>)this).CopyTo((T[])array, index);
		}

		public Int32 Count
		{
			// Computed again on every read by summing the inner counts, so the cost grows with the
			// number of inner lists.
			get { return _collection.Sum(c => c.Count); }
		}

		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				// CompareExchange lets only the first object created be stored, even when two
				// threads race, so every caller receives the same SyncRoot.
				if (_syncObject == null)
					System.Threading.Interlocked.CompareExchange(ref _syncObject, new Object(), null);
				return _syncObject;
			}
		}

		bool System.Collections.ICollection.IsSynchronized
		{
			get { return false; }
		}

		void ICollection<T>.Add(T item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<T>.Contains(T item)
		{
			return _collection.Any(c => c.Contains(item));
		}

		void ICollection<T>.CopyTo(T[] array, Int32 arrayIndex)
		{
			foreach (var item in this)
				array[arrayIndex++] = item;
		}

		bool ICollection<T>.Remove(T item)
		{
			throw new NotSupportedException();
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return true; }
		}

		int System.Collections.IList.Add(Object value)
		{
			throw new NotSupportedException();
		}

		bool System.Collections.IList.Contains(Object value)
		{
			return ((IList<T>)this).Contains((T)value);
		}

		void System.Collections.IList.Clear()
		{
			throw new NotSupportedException();
		}

		int System.Collections.IList.IndexOf(Object value)
		{
			return ((IList<T>)this).IndexOf((T)value);
		}

		void System.Collections.IList.Insert(Int32 index, Object value)
		{
			throw new NotSupportedException();
		}

		void System.Collections.IList.Remove(Object value)
		{
			throw new NotSupportedException();
		}

		void System.Collections.IList.RemoveAt(Int32 index)
		{
			throw new NotSupportedException();
		}

		object System.Collections.IList.this[Int32 index]
		{
			get { return this[index]; }
			set { throw new NotSupportedException(); }
		}

		bool System.Collections.IList.IsReadOnly
		{
			get { return true; }
		}

		bool System.Collections.IList.IsFixedSize
		{
			get { return true; }
		}

		int IList<T>.IndexOf(T item)
		{
			var comparer = EqualityComparer<T>.Default;
			var index = 0;
			foreach (var collection in _collection)
			{
				for (Int32 i = 0; i < collection.Count; ++i)
				{
					// Returns the first match across the whole view, shifted by the sizes of the
					// lists that come before it.
					if (comparer.Equals(item, collection[i]))
						return index + i;
				}
				index += collection.Count;
			}
			return -1;
		}

		void IList<T>.Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		void IList<T>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public T this[Int32 index]
		{
			get
			{
				if (index < 0) throw new ArgumentOutOfRangeException("index");
				var base_index = 0;
				foreach (var collection in _collection)
				{
					// Finds the list whose range covers the index. Given lists of 3 and 5, index 4
					// maps to item 1 of the second list. An index at or past Count falls through
					// to the throw.
					if (base_index + collection.Count > index)
						return collection[index - base_index];
					base_index += collection.Count;
				}
				throw new ArgumentOutOfRangeException("index");
			}
			set { throw new NotSupportedException(); }
		}
		#endregion

		#region INotifyCollectionChanged

		/// <summary>
		/// Raised when the contents of the collection change.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Fires the CollectionChanged event.
		/// </summary>
		protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, args);
		}

		#endregion

		#region INotifyPropertyChanged

		/// <summary>
		/// Raised when a property is set. Monitored by the UI. The VM is in control here.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Fires the PropertyChanged event.
		/// </summary>
		protected void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, args);
		}

		#endregion

		#region INotifyItemPropertyChanged

		/// <summary>
		/// An event invoked when any member in this collection raises the PropertyChanged event.
		/// </summary>
		public event ItemPropertyChangedEventHandler ItemPropertyChanged;

		#endregion
	}
}
