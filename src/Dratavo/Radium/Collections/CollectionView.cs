/*
 * Keeps a filtered, sorted snapshot array of a source list and raises a Reset notification each
 * time that snapshot is rebuilt. Setting the data source, filter or sort stores the new settings
 * under a lock and then asks the debouncer to run HandleRefresh. HandleRefresh copies the list,
 * applies the filter predicate, orders the result with the comparer and publishes it through
 * Items. Structural changes to the source list trigger a refresh, and so do item property changes
 * whose name is in the filter or sort property lists. While IsDefered is true those events only
 * mark the view dirty, and clearing the flag replays a single Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;

namespace Dratavo.Radium.Collections
{
	public class CollectionView<T> : IEnumerable<T>, IDisposable, INotifyCollectionChanged
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		readonly object LockObject = new object();
		readonly Debouncer Debouncer;
		IList<T> DataSourceCollection;
		ItemFilter<T> FilterDelegate;
		/// <summary>
		/// Starts empty so GetPropertyNames can concatenate without null checks.
		/// </summary>
		string[] FilterProperties = new string[0];
		IComparer<T> SortComparer;
		SortDirection DefaultSortDirection;
		string[] SortProperties = new string[0];
		/// <summary>
		/// Union of filter and sort property names, kept ordered because HasBindingTo looks names
		/// up with SortedArrayContains.
		/// </summary>
		string[] BindingPropertyNames;
		T[] ViewItems = new T[0];
		bool mIsDefered;

		/// <summary>
		/// Filter and sort are set before hooking and refreshing, so the first rebuild already uses
		/// them.
		/// </summary>
		public CollectionView(IList<T> dataSourceCollection, IFilterInfo<T> filter, ISortInfo<T> sort, TimeSpan debounceInterval)
		{
			if (dataSourceCollection is null) { throw new ArgumentNullException("dataSourceCollection"); }

			DataSourceCollection = dataSourceCollection;
			Debouncer = new Debouncer(debounceInterval);

			SetFilter(filter);
			SetSort(sort);
			HookCollection(dataSourceCollection);
			Refresh();
		}

		public T[] Items
		{
			// A volatile read returns the current array without writing the field, so
			// readers always see a whole array published by HandleRefresh.
			get { return Volatile.Read(ref ViewItems); }
			private set { Interlocked.Exchange(ref ViewItems, value); }
		}

		public IList<T> DataSource
		{
			set
			{
				lock (LockObject)
				{
					// The old list is unhooked before it is replaced, so its events stop reaching
					// this view.
					UnhookCollection(DataSourceCollection);
					DataSourceCollection = value;
					HookCollection(DataSourceCollection);
					Refresh();
				}
			}
		}

		public IFilterInfo<T> Filter
		{
			set
			{
				lock (LockObject)
				{
					SetFilter(value);
					Refresh();
				}
			}
		}

		public ISortInfo<T> Sort
		{
			set
			{
				lock (LockObject)
				{
					SetSort(value);
					Refresh();
				}
			}
		}

		public void Refresh()
		{
			// Debounce errors are logged instead of thrown, so the setters and event handlers that
			// call this never fail.
			try { Debouncer.Debounce(HandleRefresh); }
			catch (Exception ex) { Logger.Error(ex); }
		}

		[MirroredProperty]
		public bool IsDefered
		{
			get { return mIsDefered; }
			// Setting true clears IsDirty so only changes made during this deferral count. Setting
			// false while dirty sends a Reset through HandleCollectionChanged, which now sees
			// IsDefered false and refreshes.
			set
			{
				mIsDefered = value;
				if (mIsDefered)
				{
					IsDirty = false;
					return;
				}

				if (IsDirty) { HandleCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); }
			}
		}

		void SetFilter(IFilterInfo<T> filter)
		{
			FilterDelegate = (filter != null) ? filter.Filter : null;
			FilterProperties = (filter != null && filter.FilterProperties != null) ? filter.FilterProperties : new string[0];
			// Recomputed whenever the filter or the sort changes, because both feed the binding
			// list.
			BindingPropertyNames = GetPropertyNames();
		}

		void SetSort(ISortInfo<T> sort)
		{
			SortComparer = (sort != null) ? sort.SortComparer : null;
			DefaultSortDirection = (sort != null) ? sort.SortDirection : SortDirection.Ascending;
			SortProperties = (sort != null && sort.SortProperties != null) ? sort.SortProperties : new string[0];
			BindingPropertyNames = GetPropertyNames();
		}

		void HandleRefresh()
		{
			var result = GetUpdatedItems();
			Items = result;
			OnItemsChanged();
		}

		T[] GetUpdatedItems()
		{
			// The source is copied first, so filtering and sorting work on a fixed snapshot.
			var copiedItems = DataSourceCollection.ToArray();
			var filteredCollection = FilterCollection(copiedItems);
			var sortedCollection = SortCollection(filteredCollection);
			// Where and OrderBy are lazy, and this ToArray is what runs them.
			return sortedCollection.ToArray();
		}

		IEnumerable<T> SortCollection(IEnumerable<T> items)
		{
			if (SortComparer == null)
			{
				return items;
			}

			switch (DefaultSortDirection)
			{
				case SortDirection.Descending:
					// With a comparer on numbers, the items 3, 1, 2 come out as 3, 2, 1.
					return items.OrderByDescending(i => i, SortComparer);
				default:
					return items.OrderBy(i => i, SortComparer);
			}
		}

		IEnumerable<T> FilterCollection(IEnumerable<T> items)
		{
			if (FilterDelegate == null)
			{
				return items;
			}

			return items.Where(i => FilterDelegate(i));
		}

		void OnItemsChanged()
		{
			var handler = CollectionChanged;
			// Every rebuild is reported as a Reset, never as individual adds or removes.
			if(handler is not null)  { handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); }
		}

		void HookCollection(IList<T> collection)
		{
			if (collection is INotifyCollectionChanged changed) { changed.CollectionChanged += HandleCollectionChanged; }
			if (collection is INotifyItemPropertyChanged itemChanged) { itemChanged.ItemPropertyChanged += HandleItemPropertyChanged; }
		}

		void UnhookCollection(IList<T> collection)
		{
			if (collection is INotifyCollectionChanged changed) { changed.CollectionChanged -= HandleCollectionChanged; }
			if (collection is INotifyItemPropertyChanged itemChanged) { itemChanged.ItemPropertyChanged -= HandleItemPropertyChanged; }
		}

		void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			try
			{
				if (IsDefered)
				{
					IsDirty = true;
					return;
				}

				// Property-change args arriving on this path refresh only when the property is
				// bound; otherwise they are dropped.
				if (args is ItemPropertyChangedEventArgs)
				{
					var item_args = args as ItemPropertyChangedEventArgs;
					if (HasBindingTo(item_args.PropertyName)) { Refresh(); }
					return;
				}

				Refresh();
			}
			catch (Exception ex) { Logger.Error(ex); }
		}

		bool IsDirty { get; set; }

		void HandleItemPropertyChanged(object sender, ItemPropertyChangedEventArgs args)
		{
			try
			{
				// Unbound properties are ignored before the deferral check, so they never mark the
				// view dirty.
				if (!HasBindingTo(args.PropertyName)) { return; }

				if (IsDefered)
				{
					IsDirty = true;
				}
				else
				{
					Refresh();
				}
			}
			catch (Exception ex) { Logger.Error(ex); }
		}

		bool HasBindingTo(string name)
		{
			return BindingPropertyNames.SortedArrayContains(name);
		}

		string[] GetPropertyNames()
		{
			return FilterProperties.Concat(SortProperties).OrderBy(n => n).ToArray();
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Items is read once, so a refresh during enumeration does not change what this
			// enumerator returns.
			IEnumerable<T> items = Items;
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Only detaches from the source list's events.
		/// </summary>
		public void Dispose()
		{
			UnhookCollection(DataSourceCollection);
		}
	}
}
