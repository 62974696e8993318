/*
 * Extends ListCollectionView so that an item property change is flagged as live when it could
 * affect the item's filtering, grouping or sort position. Events arrive through
 * ItemPropertyChangedEventManager, and OnItemPropertyChange sets IsLiveProperty on the shared
 * args, which DispatchedObservableCollection reads after raising ItemPropertyChanged to move the
 * item. Per-property answers for grouping and sorting are cached and cleared when the description
 * collections change or are replaced. IsDefered can hold back collection-changed notifications and
 * replace them with one Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;

namespace Dratavo.Radium.Collections
{
	public class LiveShapingCollectionView : ListCollectionView, IWeakEventListener
	{
		/// <summary>
		/// With a custom sort, the given property names are pre-marked as sort properties, since a
		/// comparer exposes no names that SortDescriptions could match.
		/// </summary>
		public LiveShapingCollectionView(System.Collections.IList list, System.Collections.IComparer customSort = null, string[] customSortPropertyNames = null) : base(list)
		{
			this.filterableProperties = new HashSet<string>();
			this.syncLock = new SmartLock("LiveShapingCollectionView.lock1", -1);
			this.GroupNameFilteredCache = new Dictionary<string, bool>();
			this.SortNameFilteredCache = new Dictionary<string, bool>();
			INotifyItemPropertyChanged notifyItemPropertyChanged = list as INotifyItemPropertyChanged;
			if (notifyItemPropertyChanged != null)
			{
				ItemPropertyChangedEventManager.AddListener(notifyItemPropertyChanged, this);
			}
			if (customSort != null)
			{
				base.CustomSort = customSort;
				if (customSortPropertyNames != null)
				{
					foreach (string propertyName in customSortPropertyNames)
					{
						this.SortNameFilteredCache[propertyName] = true;
					}
				}
			}
			// Keeps the current description collections so IsGroupFiltered and IsSortFiltered can
			// detect a replaced instance and move the subscription.
			this.sortDescriptions = this.SortDescriptions;
			this.groupDescriptions = this.GroupDescriptions;
			if (this.sortDescriptions != null)
			{
				this.sortDescriptions.CollectionChanged += this.sortDescriptions_CollectionChanged;
			}
			if (this.groupDescriptions != null)
			{
				this.groupDescriptions.CollectionChanged += this.groupDescriptions_CollectionChanged;
			}
		}

		/// <summary>
		/// Any change to the group descriptions invalidates the cached answers; failures are logged
		/// instead of escaping the event.
		/// </summary>
		private void groupDescriptions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				this.GroupNameFilteredCache.Clear();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, null, null);
			}
		}

		private void sortDescriptions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				this.SortNameFilteredCache.Clear();
			}
			catch (Exception ex)
			{
				Logger.Error(ex, null, null);
			}
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof(ItemPropertyChangedEventManager))
			{
				this.OnItemPropertyChange(sender, (ItemPropertyChangedEventArgs)e);
			}
			return true;
		}

		/// <summary>
		/// Limits the filter check to the named members; with none added, every property change
		/// counts as filter-relevant.
		/// </summary>
		public void AddFilterExpressions<TClass>(params Expression<Func<TClass, object>>[] expressions)
		{
			foreach (string propertyName in from e in expressions
			select e.GetMemberName<TClass, object>())
			{
				this.filterableProperties.Add(propertyName);
			}
		}

		public string Name { get; set; }

		private void OnItemPropertyChange(object sender, ItemPropertyChangedEventArgs args)
		{
			// Keeps a true already set by another listener of the same event, and otherwise ORs
			// the filter, group and sort checks.
			args.IsLiveProperty = (args.IsLiveProperty || (this.IsPropertyFiltered(args.PropertyName) && this.FilterMatch(args.Sender))) || this.IsGroupFiltered(args.PropertyName) || this.IsSortFiltered(args.PropertyName);
		}

		/// <summary>
		/// True when the item is not currently in the view or fails the filter.
		/// </summary>
		private bool FilterMatch(object item)
		{
			return !base.Contains(item) || !this.Filter(item);
		}

		private bool IsPropertyFiltered(string name)
		{
			return this.Filter != null && (this.filterableProperties.Count == 0 || this.filterableProperties.Contains(name));
		}

		private bool IsGroupFiltered(string name)
		{
			// When the base view returns a new GroupDescriptions instance, the handler moves to it
			// and the cache is cleared, since cached answers belonged to the old descriptions.
			if (this.groupDescriptions != this.GroupDescriptions)
			{
				this.groupDescriptions.CollectionChanged -= this.groupDescriptions_CollectionChanged;
				this.groupDescriptions = this.GroupDescriptions;
				if (this.groupDescriptions != null)
				{
					this.groupDescriptions.CollectionChanged += this.groupDescriptions_CollectionChanged;
				}
				this.GroupNameFilteredCache.Clear();
			}
			bool isGroupProperty;
			using (this.syncLock.Enter("LiveShapingCollectionView.IsGroupFiltered"))
			{
				if (!this.GroupNameFilteredCache.TryGetValue(name, out isGroupProperty))
				{
					isGroupProperty = this.GroupDescriptions.Any(delegate(GroupDescription d)
					{
						PropertyGroupDescription propertyGroupDescription = d as PropertyGroupDescription;
						// A group description that is not a PropertyGroupDescription matches every
						// property name.
						return propertyGroupDescription == null || LiveShapingCollectionView.IsPropertyMatch(propertyGroupDescription.PropertyName, name);
					});
					this.GroupNameFilteredCache[name] = isGroupProperty;
				}
			}
			return isGroupProperty;
		}

		private bool IsSortFiltered(string name)
		{
			if (this.sortDescriptions != this.SortDescriptions)
			{
				this.sortDescriptions.CollectionChanged -= this.sortDescriptions_CollectionChanged;
				this.sortDescriptions = this.SortDescriptions;
				if (this.sortDescriptions != null)
				{
					this.sortDescriptions.CollectionChanged += this.sortDescriptions_CollectionChanged;
				}
				this.SortNameFilteredCache.Clear();
			}
			bool isSortProperty;
			using (this.syncLock.Enter("LiveShapingCollectionView.IsSortFiltered"))
			{
				if (!this.SortNameFilteredCache.TryGetValue(name, out isSortProperty))
				{
					isSortProperty = this.SortDescriptions.Any((SortDescription s) => LiveShapingCollectionView.IsPropertyMatch(s.PropertyName, name));
					this.SortNameFilteredCache[name] = isSortProperty;
				}
			}
			return isSortProperty;
		}

		/// <summary>
		/// Matches whole path segments: for name "Customer", "Customer" and "Customer.Name" match
		/// but "CustomerId" does not.
		/// </summary>
		private static bool IsPropertyMatch(string property, string name)
		{
			return property.StartsWith(name) && (property.Length == name.Length || property[name.Length] == '.');
		}

		public Predicate<object> CustomFilter { get; set; }

		public void SetFilter(Predicate<object> filter, Predicate<object> filter2)
		{
			// Filter requires both predicates while CustomFilter keeps only the first.
			this.Filter = (object o) => filter(o) && filter2(o);
			this.CustomFilter = filter;
		}

		/// <summary>
		/// While true, collection-changed notifications are swallowed and remembered; setting it to
		/// false raises one Reset if any were swallowed, and setting it to true clears that memory.
		/// </summary>
		public bool IsDefered
		{
			get
			{
				return this.isDefered;
			}
			set
			{
				this.isDefered = value;
				if (this.isDefered)
				{
					this.HasDeferredChanges = false;
					return;
				}
				if (this.HasDeferredChanges)
				{
					this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				}
			}
		}

		private bool HasDeferredChanges
		{
			get
			{
				return this.hasDeferredChanges;
			}
			set
			{
				this.hasDeferredChanges = value;
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			if (!this.IsDefered)
			{
				base.OnCollectionChanged(args);
				return;
			}
			this.HasDeferredChanges = true;
		}

		private INotifyCollectionChanged sortDescriptions;

		private INotifyCollectionChanged groupDescriptions;

		private readonly HashSet<string> filterableProperties;

		private readonly SmartLock syncLock;

		/// <summary>
		/// Maps a property name to whether any group description uses it; looked up and filled
		/// under syncLock.
		/// </summary>
		private Dictionary<string, bool> GroupNameFilteredCache;

		private Dictionary<string, bool> SortNameFilteredCache;

		private bool isDefered;

		private bool hasDeferredChanges;
	}
}
