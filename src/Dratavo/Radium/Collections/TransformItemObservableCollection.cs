/*
 * Keeps a read-only list of converted items in step with a source sequence, turning each TInput
 * into a T through a supplied function. The constructor fills the list from the whole source. When
 * the source raises collection-change notifications, the constructor subscribes through the weak
 * CollectionChangedEventManager, so the source does not keep this collection alive. Each
 * notification reaches ReceiveWeakEvent, then passes under a write lock into ConvertIncoming.
 * There it is replayed as a single-item insert, remove, replace or move, or else as a full
 * rebuild. An optional onRemove callback receives each converted item after it leaves the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Converts incoming values from a source collection to an expected type.
    /// </summary>
    /// <typeparam name="TInput">The type coming from the source collection.</typeparam>
    /// <typeparam name="T">The type the values will be converted to.</typeparam>
    [Serializable]
    public class TransformItemObservableCollection<TInput, T> : ItemObservableCollectionBase<T>, IWeakEventListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransformItemObservableCollection&lt;TInput, T&gt;"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="convert">The convert.</param>
        /// <param name="onRemove">The on remove.</param>
        /// <exception cref="System.ArgumentNullException">
        /// source
        /// or
        /// convert
        /// </exception>
        public TransformItemObservableCollection(IEnumerable<TInput> source, Func<TInput, T> convert, Action<T> onRemove = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (convert == null)
            {
                throw new ArgumentNullException("convert");
            }
            this.sourceCollection = source;
            this.convertSelector = convert;
            this.onRemove = onRemove;
            INotifyCollectionChanged notifyCollectionChanged = this.sourceCollection as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                CollectionChangedEventManager.AddListener(notifyCollectionChanged, this);
            }
            // hydratedSource is still false at this point, so the initial contents are built by
            // treating the source as a reset.
            using (base.WriteLock("sourcehydration"))
            {
                if (!(this.hydratedSource))
                {
                    this.ConvertIncoming(CollectionHelper.ResetEvent);
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public override bool IsReadOnly
        {
            get
            {
                // Callers cannot edit this list; it changes only in response to the source.
                return true;
            }
        }
        /// <summary>
        /// Receives collection change events from the source collection.
        /// </summary>
        public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
        {
            this.SourceCollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
            // Returning true reports the event to the weak event manager as handled.
            return true;
        }
        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            using (base.WriteLock("sourcehydration"))
            {
                // The first notification after construction is applied as a full rebuild from the
                // source rather than as its own action, and only then is hydratedSource set.
                if (!(this.hydratedSource))
                {
                    this.ConvertIncoming(CollectionHelper.ResetEvent);
                    this.hydratedSource = true;
                    return;
                }
                this.ConvertIncoming(e);
            }
        }
        private void ConvertIncoming(NotifyCollectionChangedEventArgs args)
        {
            // Item-property notifications carry no structural change, so they are passed on
            // unchanged without touching the list.
            ItemPropertyChangedEventArgs ipcargs = args as ItemPropertyChangedEventArgs;
            if (ipcargs != null)
            {
                this.OnCollectionChanged(ipcargs);
                return;
            }
            // Only single-item changes with a known index are replayed directly. For example, an
            // Add of three items, or a Remove with OldStartingIndex -1, is turned into a reset and
            // handled by the rebuild below.
            if ((args.OldItems != null && (args.OldItems.Count > 1 || args.OldStartingIndex < 0)) || (args.NewItems != null && (args.NewItems.Count > 1 || args.NewStartingIndex < 0)))
            {
                args = CollectionHelper.ResetEvent;
            }
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.InsertItem(args.NewStartingIndex, this.convertSelector((TInput)args.NewItems[0]));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        // The item is read before removal so the callback can receive it once the
                        // list no longer holds it.
                        T removeItem = this.Items[args.OldStartingIndex];
                        this.RemoveItem(args.OldStartingIndex);
                        if (this.onRemove != null)
                        {
                            this.onRemove(removeItem);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        // The position of the item being overwritten comes from NewStartingIndex.
                        // If the converted value equals the current one, the list is left as it is
                        // and onRemove is not called.
                        T oldItem = this.Items[args.NewStartingIndex];
                        T newItem = this.convertSelector((TInput)args.NewItems[0]);
                        if (!Equals(oldItem, newItem))
                        {
                            this.SetItem(args.NewStartingIndex, newItem);
                            if (onRemove != null)
                            {
                                this.onRemove(oldItem);
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Move:
                    this.MoveItem(args.OldStartingIndex, args.NewStartingIndex);
                    break;
                default:
                    using (this.DeferEvents())
                    {
                        if (this.onRemove != null)
                        {
                            // The items are copied before clearing so that onRemove can be called
                            // on each of them after the list is emptied.
                            T[] toRemove = this.Items.ToArray();
                            this.ClearItems();
                            foreach (T item in toRemove)
                            {
                                this.onRemove(item);
                            }
                        }
                        else
                        {
                            this.ClearItems();
                        }
                        // The rebuild enumerates the entire source again and converts every
                        // element, so its cost grows with the size of the source.
                        this.InsertItems(0, this.sourceCollection.Select(this.convertSelector));
                    }
                    break;
            }
        }
        /// <summary>
        /// Enumerated afresh on every rebuild, so a reset reads the source's current contents.
        /// </summary>
        private readonly IEnumerable<TInput> sourceCollection;
        private readonly Func<TInput, T> convertSelector;
        private readonly Action<T> onRemove;
        /// <summary>
        /// False until the first source notification has been processed.
        /// </summary>
        private bool hydratedSource;
    }
}
