using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Provides a collection of lists as a single list
    /// </summary>
    public class CompositeObservableCollection<T> : IList<T>, IList, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged, INotifyItemPropertyChanged, IWeakEventListener
    {
        /// <summary>
        /// List of internal lists
        /// </summary>
        private readonly List<IReadOnlyList<T>> m_lists;

        /// <summary>
        /// Thread safety locking object for the collection
        /// </summary>
        private object m_syncRoot;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeObservableCollection{T}"/> class.
        /// </summary>
        public CompositeObservableCollection() : base()
        {
            this.m_lists = new List<IReadOnlyList<T>>();
        }

        /// <summary>
        /// Adds a collection to this composite collection
        /// </summary>
        /// <param name="collection">Collection to add.</param>
        public void Add(IReadOnlyList<T> collection)
        {
            // Each list may be added only once. A duplicate would receive the same child events
            // twice and would be counted twice in Count and in indexing.
            if(this.m_lists.Contains(collection))throw new System.ArgumentException("Cannot add list to itself.", "collection");

            var notifyCollection = collection as INotifyCollectionChanged;
            if(notifyCollection != null)
            {
                // Weak event managers are used so the member lists do not keep this composite
                // alive through their event handlers.
                CollectionChangedEventManager.AddListener(notifyCollection, this);
            }

            var notifyItem = collection as INotifyItemPropertyChanged;
            if(notifyItem != null)
            {
                ItemPropertyChangedEventManager.AddListener(notifyItem, this);
            }


            // The list is appended only after the listeners are registered. Its items always come
            // after the items of every list added earlier.
            this.m_lists.Add(collection);

            this.OnPropertyChanged(CollectionHelper.CountArgs);
            this.OnPropertyChanged(CollectionHelper.IndexerArgs);
            // A Reset is raised rather than an Add, because the whole new list appears at once,
            // possibly as several items.
            this.OnCollectionChanged(CollectionHelper.ResetArgs);
        }

        /// <summary>
        /// Receives change events from the child observable collections
        /// </summary>
        /// <remarks>Implements IWeakEventListener</remarks>
        bool IWeakEventListener.ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
        {
            // Running total of the sizes of the lists before the sender, so the sender's local
            // indexes can be shifted into composite positions. For example, with lists of 3 and 5
            // items, an event from the second list gets start = 3.
            var start = 0;
            foreach(var list in m_lists)
            {
                // Lists are matched by reference, so the first list in order that is the sender
                // decides the offset.
                if(ReferenceEquals(list, sender)) // list matches
                {
                    if(managerType == typeof(CollectionChangedEventManager))
                    {
                        this.HandleCollectionChanged(start, (NotifyCollectionChangedEventArgs)e);
                    }
                    else if(managerType == typeof(ItemPropertyChangedEventManager))
                    {
                        this.HandleItemPropertyChanged(start, (ItemPropertyChangedEventArgs)e);
                    }
                    else
                    {
                        // Dunno what to do with this event
                        return false;
                    }
                    return true;
                }
                start += list.Count;
            }
            // The sender is no longer among the member lists, so the event is not handled.
            return false;
        }

        /// <summary>
        /// Handles the collection changed.
        /// </summary>
        /// <param name="start">Index of the starting.</param>
        /// <param name="args">Event Args.</param>
        private void HandleCollectionChanged(int start, NotifyCollectionChangedEventArgs args)
        {
            //Collection changing events are too complicated, just reset everything
            if(args.Action == NotifyCollectionChangedAction.Reset || args.OldItems != null && (args.OldItems.Count > 1 || args.OldStartingIndex < 0) || args.NewItems != null && (args.NewItems.Count > 1 || args.NewStartingIndex < 0))
            {
                this.OnPropertyChanged(CollectionHelper.CountArgs);
                this.OnPropertyChanged(CollectionHelper.IndexerArgs);
                this.OnCollectionChanged(CollectionHelper.ResetArgs);
                return;
            }
            // Replace and Move leave the total unchanged, so Count is only announced when items
            // were actually added or removed.
            if(CollectionHelper.CountDelta(args) != 0)
            {
                this.OnPropertyChanged(CollectionHelper.CountArgs);
            }
            this.OnPropertyChanged(CollectionHelper.IndexerArgs);
            // The child's indexes are shifted by the sender's start. For example, an add at index
            // 2 of a list that starts at 3 becomes an add at index 5.
            this.OnCollectionChanged(args.Offset(start));
        }

        /// <summary>
        /// Handles the item property changed.
        /// </summary>
        /// <param name="start">Index of the starting.</param>
        /// <param name="args">Event Args.</param>
        private void HandleItemPropertyChanged(int start, ItemPropertyChangedEventArgs args)
        {
            // The item's index is shifted to its composite position before the event is raised
            // again to this collection's listeners.
            var moddedArgs = args.Offset(start);
            var temp = this.ItemPropertyChanged;
            if (temp != null)
            {
                temp(this, moddedArgs);
                // A listener may mark the shifted copy as live. The flag is copied back so that
                // the source list sees the answer on the args it raised.
                if (moddedArgs.IsLiveProperty)
                {
                    args.IsLiveProperty = true;
                }
            }
        }

        #region IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // The lists are read lazily, in order. A member list that changes during enumeration
            // follows that list's own enumerator rules.
            return this.m_lists.SelectMany(c => c).GetEnumerator();
        }
        #endregion

        #region ICollection<T>

        /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.ICollection" /> to an <see cref="T:System.Array" />, starting at a particular <see cref="T:System.Array" /> index.
        /// </summary>
        void System.Collections.ICollection.CopyTo(System.Array array, int index)
        {
            ((ICollection<T>)this).CopyTo((T[])array, index);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        public int Count
        {
            // Count is recomputed on every call, so it always reflects the current sizes of the
            // member lists. The cost grows with the number of lists.
            get { return this.m_lists.Sum(c => c.Count); }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get
            {
                if(this.m_syncRoot == null)
                {
                    // Only the first thread to get here stores an object, so every caller receives
                    // the same lock instance.
                    Interlocked.CompareExchange(ref this.m_syncRoot, new object(), null);
                }
                return this.m_syncRoot;
            }
        }

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        void ICollection<T>.Clear()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
        /// </summary>
        bool ICollection<T>.Contains(T item)
        {
            return this.m_lists.Any(list => list.Contains(item));
        }

        /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1" /> to an <see cref="T:System.Array" />, starting at a particular <see cref="T:System.Array" /> index.
        /// </summary>
        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            // The caller must size the array to hold Count items from arrayIndex. If it is too
            // short, an IndexOutOfRangeException is thrown partway through, leaving the array
            // partly written.
            foreach(var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        bool ICollection<T>.Remove(T item)
        {
            throw new System.NotSupportedException();
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return true; }
        }

        #endregion

        #region IList
        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.IList" />.
        /// </summary>
        int IList.Add(object value)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.IList" /> contains a specific value.
        /// </summary>
        bool IList.Contains(object value)
        {
            // The value is cast to T, so an object of another type makes the cast throw.
            return ((ICollection<T>)this).Contains((T)value);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.IList" />.
        /// </summary>
        void IList.Clear()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.IList" />.
        /// </summary>
        int IList.IndexOf(object value)
        {
            return ((IList<T>)this).IndexOf((T)value);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.IList" /> at the specified index.
        /// </summary>
        void IList.Insert(int index, object value)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.IList" />.
        /// </summary>
        void IList.Remove(object value)
        {
            throw new System.NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            throw new System.NotSupportedException();
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new System.NotSupportedException(); }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        #endregion

        #region IList

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1" />.
        /// </summary>
        int IList<T>.IndexOf(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            var offset = 0;
            // The lists are searched in order and the first match wins, so an item that appears in
            // several lists reports its earliest composite position.
            foreach(var list in this.m_lists)
            {
                for(var i = 0; i < list.Count; i++)
                {
                    if(comparer.Equals(item, list[i]))
                    {
                        return offset + i;
                    }
                }
                offset += list.Count;
            }
            return -1;
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1" /> at the specified index.
        /// </summary>
        void IList<T>.Insert(int index, T item)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1" /> item at the specified index.
        /// </summary>
        void IList<T>.RemoveAt(int index)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Gets or sets the <see cref="T:System.Collections.Generic.IList`1" /> element at the specified index.
        /// </summary>
        public T this[int index]
        {
            get
            {
                // Negative indexes are rejected before the walk, because the range test below
                // would otherwise accept them in the first list.
                if(index < 0) throw new System.ArgumentOutOfRangeException("index", "Index must be positive.");
                var start = 0;
                foreach(var list in m_lists)
                {
                    // The index falls inside the current list when it is less than that list's end
                    // position. For example, with lists of 3 and 5, index 4 maps to item 1 of the
                    // second list.
                    if(start + list.Count > index)
                    {
                        return list[index - start];
                    }
                    start += list.Count;
                }
                throw new System.ArgumentOutOfRangeException("index", "Index exceeded limits of the collection.");
            }
            set { throw new System.NotSupportedException(); }
        }

        #endregion

        /// <summary>
        /// Gets or sets the ItemPropertyChanged event.
        /// </summary>
        /// <value>The ItemPropertyChanged event.</value>
        public event ItemPropertyChangedEventHandler ItemPropertyChanged;

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        /// <remarks>Implements INotifyCollectionChanged</remarks>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        /// <remarks>Implements INotifyPropertyChanged</remarks>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a collection changes.
        /// </summary>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            var temp = this.CollectionChanged;
            if(temp != null) temp(this, args);
        }

        /// <summary>
        /// Called when a property changes.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            var temp = this.PropertyChanged;
            if(temp != null) temp(this, args);
        }
    }
}
