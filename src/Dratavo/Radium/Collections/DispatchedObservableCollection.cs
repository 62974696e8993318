/*
 * Mirrors a source sequence into the inherited ObservableCollection list and replays its changes
 * through AppHelper's invoke calls rather than on the thread that raised them. Receive, fed by the
 * weak collection-changed listener, either stores a full array snapshot or queues the event under
 * syncLock. HandleChange later swaps that pending state out, applies it to Items and raises the
 * matching notifications. Full and PartialChanges are shared between the two and touched only
 * under the lock, while status records how the first change was taken.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Dratavo.Common;
using Dratavo.Common.Threading;

namespace Dratavo.Radium.Collections
{
	[Serializable]
	public class DispatchedObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, System.Collections.IList, IWeakEventListener, INotifyItemPropertyChanged
	{
		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				return true;
			}
		}

		bool System.Collections.IList.IsFixedSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Subscribes to the source before reading its initial items, so a change raised in between
		/// still reaches Receive; throws ArgumentNullException for a null source and skips the
		/// initial copy for an empty one.
		/// </summary>
		public DispatchedObservableCollection(IEnumerable<T> collection)
		{
			this.syncLock = new SmartLock("DispatchedObservableCollection.lock1", -1);
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			this.internalCollectionLink = collection;
			INotifyCollectionChanged notifyCollectionChanged = this.internalCollectionLink as INotifyCollectionChanged;
			if (notifyCollectionChanged != null)
			{
				CollectionChangedEventManager.AddListener(notifyCollectionChanged, this);
			}
			T[] initialItems = this.internalCollectionLink.ToArray<T>();
			if (initialItems.Length == 0)
			{
				return;
			}
			// The copy is skipped once status is Incremental, so it never overwrites items
			// HandleChange has already placed or that queued events are relative to.
			AppHelper.Invoke(delegate
			{
				if (this.status == DispatchedObservableCollection<T>.Status.Incremental)
				{
					return;
				}
				using (this.syncLock.Enter("DispatchedObservableCollection.InitialItems"))
				{
					this.CopyInto(initialItems);
				}
			}, null);
		}

		/// <summary>
		/// The copy wraps the same source sequence, not this collection's current items, and
		/// registers its own listener.
		/// </summary>
		public DispatchedObservableCollection<T> Copy()
		{
			return new DispatchedObservableCollection<T>(this.internalCollectionLink);
		}

		/// <summary>
		/// Every weak event delivered here is cast to NotifyCollectionChangedEventArgs; any other
		/// args type makes the cast throw.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			this.Receive((NotifyCollectionChangedEventArgs)e);
			return true;
		}

		private void Receive(NotifyCollectionChangedEventArgs a)
		{
			// A snapshot is needed for Reset and for any event carrying several items or a
			// negative index, because Apply handles only one item at a known position.
			bool needsSnapshot = a.Action == NotifyCollectionChangedAction.Reset || (a.OldItems != null && (a.OldItems.Count > 1 || a.OldStartingIndex < 0)) || (a.NewItems != null && (a.NewItems.Count > 1 || a.NewStartingIndex < 0));
			bool isFirstEvent = this.status == DispatchedObservableCollection<T>.Status.None;
			// The first event is snapshotted too unless it is an item property change, which never
			// takes a snapshot; the source is read before the lock is taken.
			T[] snapshot = (((needsSnapshot || isFirstEvent) && !(a is ItemPropertyChangedEventArgs)) ? this.internalCollectionLink.ToArray<T>() : null);
			using (this.syncLock.Enter("DispatchedObservableCollection.Receive"))
			{
				// If Delayed shows the first event is exactly the difference between Items and the
				// snapshot, the snapshot is discarded and the event is queued like any other.
				if (snapshot != null && !needsSnapshot && this.Delayed(a, snapshot))
				{
					snapshot = null;
				}
				// HandleChange is scheduled only when nothing is pending, so one queued call
				// drains everything received before it runs.
				if (this.Full == null && this.PartialChanges == null)
				{
					AppHelper.BeginInvoke(DispatcherPriority.DataBind, new Action(this.HandleChange), null);
				}
				// A snapshot supersedes all events queued before it; events arriving afterwards
				// are appended to PartialChanges behind it.
				if (snapshot != null)
				{
					this.Full = snapshot;
					this.PartialChanges = null;
				}
				else
				{
					if (this.PartialChanges == null)
					{
						this.PartialChanges = new List<NotifyCollectionChangedEventArgs>();
					}
					this.PartialChanges.Add(a);
				}
			}
			if (isFirstEvent)
			{
				this.status = ((snapshot != null) ? DispatchedObservableCollection<T>.Status.Snapshot : DispatchedObservableCollection<T>.Status.Incremental);
			}
		}

		private void HandleChange()
		{
			long ticks = DateTime.UtcNow.Ticks;
			T[] full;
			List<NotifyCollectionChangedEventArgs> pendingChanges;
			// Pending state is swapped out under the lock so Receive can keep queuing while this
			// method works without holding it.
			using (this.syncLock.Enter("DispatchedObservableCollection.HandleChange"))
			{
				full = this.Full;
				pendingChanges = this.PartialChanges;
				this.Full = null;
				this.PartialChanges = null;
			}
			base.CheckReentrancy();
			int count = this.Items.Count;
			if (full != null)
			{
				// An identical snapshot raises nothing; otherwise Items is replaced silently and a
				// single Reset is raised at the end.
				if (this.Items.Count == full.Length && this.Items.SequenceEqual(full))
				{
					full = null;
				}
				else
				{
					this.CopyInto(full);
				}
				this.status = DispatchedObservableCollection<T>.Status.Incremental;
			}
			if (pendingChanges != null)
			{
				int processed = 0;
				// Events are applied until about 100 ms (1,000,000 ticks of 100 ns) have passed;
				// without a snapshot the first event is always applied even past that. With a
				// snapshot, events update Items silently and item property changes are dropped, as
				// the final Reset covers them.
				while (processed < pendingChanges.Count && ((processed <= 0 && full == null) || DateTime.UtcNow.Ticks - ticks <= 1000000L))
				{
					NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs = pendingChanges[processed];
					ItemPropertyChangedEventArgs itemPropertyChangedEventArgs = notifyCollectionChangedEventArgs as ItemPropertyChangedEventArgs;
					if (itemPropertyChangedEventArgs == null)
					{
						if (DispatchedObservableCollection<T>.Apply(notifyCollectionChangedEventArgs, this.Items) && full == null)
						{
							// Count is raised only when CountDelta reports a nonzero change for
							// the event.
							if (notifyCollectionChangedEventArgs.CountDelta() != 0)
							{
								OnPropertyChanged(CollectionHelper.lengthArgs);
							}
							OnPropertyChanged(CollectionHelper.indexerArgs);
							OnCollectionChanged(notifyCollectionChangedEventArgs);
						}
					}
					else if (full == null)
					{
						this.HandleItemPropertyChange(itemPropertyChangedEventArgs);
					}
					processed++;
				}
				// Events left over after the time budget are requeued ahead of any that arrived
				// meanwhile; if a new snapshot was stored in the meantime they are dropped, since
				// it supersedes them.
				if (processed < pendingChanges.Count)
				{
					pendingChanges.RemoveRange(0, processed);
					using (this.syncLock.Enter("DispatchedObservableCollection.HandleChange.PartialChanges"))
					{
						if (this.Full == null)
						{
							if (this.PartialChanges == null)
							{
								// A null PartialChanges means no call is pending, so one is
								// scheduled; otherwise the call already scheduled picks up the
								// merged list.
								AppHelper.BeginInvoke(DispatcherPriority.DataBind, new Action(this.HandleChange), null);
							}
							else
							{
								pendingChanges.AddRange(this.PartialChanges);
							}
							this.PartialChanges = pendingChanges;
						}
					}
				}
			}
			if (full != null)
			{
				if (count != this.Items.Count)
				{
					OnPropertyChanged(CollectionHelper.lengthArgs);
				}
				OnPropertyChanged(CollectionHelper.indexerArgs);
				OnCollectionChanged(CollectionHelper.resetArgs);
			}
		}

		/// <summary>
		/// Applies a single-item event at its reported index and returns false for Reset or any
		/// other action. Move with old 1 and new 3 on [a,b,c,d,e] removes b giving [a,c,d,e], then
		/// inserts at 3 giving [a,c,d,b,e].
		/// </summary>
		private static bool Apply(NotifyCollectionChangedEventArgs a, IList<T> list)
		{
			switch (a.Action)
			{
			case NotifyCollectionChangedAction.Add:
				list.Insert(a.NewStartingIndex, (T)a.NewItems[0]);
				return true;
			case NotifyCollectionChangedAction.Remove:
				list.RemoveAt(a.OldStartingIndex);
				return true;
			case NotifyCollectionChangedAction.Replace:
				list[a.NewStartingIndex] = (T)a.NewItems[0];
				return true;
			case NotifyCollectionChangedAction.Move:
				list.RemoveAt(a.OldStartingIndex);
				list.Insert(a.NewStartingIndex, (T)a.NewItems[0]);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies the event to a copy of Items and compares the result with the snapshot; the
		/// length check avoids building the copy when the counts cannot match.
		/// </summary>
		private bool Delayed(NotifyCollectionChangedEventArgs a, T[] full)
		{
			if (this.Items.Count + a.CountDelta() != full.Length)
			{
				return false;
			}
			List<T> list = new List<T>(this.Items.Count + 1);
			list.AddRange(this.Items);
			DispatchedObservableCollection<T>.Apply(a, list);
			return list.SequenceEqual(full);
		}

		/// <summary>
		/// Casts Items to List&lt;T&gt; and refills it in place without raising any notification,
		/// so callers raise whatever is needed.
		/// </summary>
		private void CopyInto(IEnumerable<T> collection)
		{
			List<T> list = (List<T>)this.Items;
			list.Clear();
			list.AddRange(collection);
		}

		public event ItemPropertyChangedEventHandler ItemPropertyChanged;

		/// <summary>
		/// Handlers run first and may set IsLiveProperty; when they do, the item is removed and
		/// reinserted with a notification after each step so views re-evaluate it. Nothing happens
		/// when no handler is attached.
		/// </summary>
		private void HandleItemPropertyChange(ItemPropertyChangedEventArgs args)
		{
			ItemPropertyChangedEventHandler itemPropertyChanged = this.ItemPropertyChanged;
			if (itemPropertyChanged == null)
			{
				return;
			}
			args.ResetNew();
			itemPropertyChanged(this, args);
			if (!args.IsLiveProperty)
			{
				return;
			}
			this.Items.RemoveAt(args.OldStartingIndex);
			OnCollectionChanged(args.OldResetArgs);
			this.Items.Insert(args.NewStartingIndex, (T)((object)args.NewItems[0]));
			OnCollectionChanged(args.NewResetArgs);
		}

		private readonly SmartLock syncLock;

		private readonly IEnumerable<T> internalCollectionLink;

		/// <summary>
		/// Latest snapshot awaiting HandleChange, or null.
		/// </summary>
		private T[] Full;

		/// <summary>
		/// Events received since the last snapshot, in arrival order; null when none are pending.
		/// </summary>
		private List<NotifyCollectionChangedEventArgs> PartialChanges;

		/// <summary>
		/// None until the first event; written outside the lock.
		/// </summary>
		private DispatchedObservableCollection<T>.Status status;

		private enum Status
		{
			None,
			Snapshot,
			Incremental
		}
	}
}
