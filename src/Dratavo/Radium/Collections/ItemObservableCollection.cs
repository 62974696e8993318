using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Collections
{
    /// <summary>
    /// Adds find-then-change operations whose search and change both run under one write lock, so
    /// no other writer can slip in between.
    /// </summary>
    [Serializable]
    public class ItemObservableCollection<T> : ItemObservableCollectionBase<T>
    {
        public ItemObservableCollection()
        {
        }

        public ItemObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the add item factory
        /// while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="item">Item to add if no match is found</param>
        /// <param name="updateItemFactory">The method used to build the updated item</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, T item, Func<T, T> updateItemFactory)
        {
            var wasAdded = false;
            // The item is created by the caller before the lock is taken and is discarded when a
            // match exists.
            return AddOrUpdate(match, () => item, updateItemFactory, out wasAdded);
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the factory method while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="item">Item to add if no match is found</param>
        /// <param name="updateItemFactory">The method used to build the updated item</param>
        /// <param name="wasAdded">If an element was added or updated</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, T item, Func<T, T> updateItemFactory, out bool wasAdded)
        {
            return AddOrUpdate(match, () => item, updateItemFactory, out wasAdded);
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the add item factory
        /// while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="addItemFactory">The method used to build a new item if no match is found</param>
        /// <param name="updateItemFactory">The method used to build the updated item</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, Func<T> addItemFactory, Func<T, T> updateItemFactory)
        {
            var wasAdded = false;
            return AddOrUpdate(match, addItemFactory, updateItemFactory, out wasAdded);
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the factory method while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="addItemFactory">The method used to build a new item if no match is found</param>
        /// <param name="updateItemFactory">The method used to build the updated item</param>
        /// <param name="wasAdded">If an element was added or updated</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, Func<T> addItemFactory, Func<T, T> updateItemFactory, out bool wasAdded)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            // wasAdded is true only when a new item was appended, and false when an existing one
            // was updated.
            return AddOrUpdate(() => Items.FindIndex(match), addItemFactory, updateItemFactory, out wasAdded);
        }

        protected T AddOrUpdate(Func<int> find, Func<T> addItemFactory, Func<T, T> updateItemFactory, out bool wasAdded)
        {
            // Both factories are checked even though only one of them runs.
            if (addItemFactory == null)
            {
                throw new ArgumentNullException(nameof(addItemFactory));
            }

            if (updateItemFactory == null)
            {
                throw new ArgumentNullException(nameof(updateItemFactory));
            }

            // Whichever factory runs is called while the write lock is held.
            using (WriteLock())
            {
                var i = find();
                // Only the first match is updated; later duplicates are left alone.
                if (i >= 0)
                {
                    // The slot is replaced with the factory's result, which may be a different
                    // instance from the one found.
                    var item = updateItemFactory(Items[i]);
                    SetItem(i, item);
                    wasAdded = false;
                    return item;
                }

                var newItem = addItemFactory();
                Add(newItem);
                wasAdded = true;
                return newItem;
            }
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the add item factory
        /// while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="item">Item to add if no match is found</param>
        /// <param name="updateItemAction">The method used to update the item</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, T item, Action<T> updateItemAction)
        {
            var wasAdded = false;
            return AddOrUpdate(match, () => item, updateItemAction, out wasAdded);
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the factory method while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="item">Item to add if no match is found</param>
        /// <param name="updateItemAction">The method used to update the item</param>
        /// <param name="wasAdded">If an element was added or updated</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, T item, Action<T> updateItemAction, out bool wasAdded)
        {
            return AddOrUpdate(match, () => item, updateItemAction, out wasAdded);
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the add item factory
        /// while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="addItemFactory">The method used to build a new item if no match is found</param>
        /// <param name="updateItemAction">The method used to update the item</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, Func<T> addItemFactory, Action<T> updateItemAction)
        {
            var wasAdded = false;
            return AddOrUpdate(match, addItemFactory, updateItemAction, out wasAdded);
        }

        /// <summary>
        /// Searches for the first element matching <paramref name="match"/> and updates it with the factory method,
        /// or if no existing element is matched, adds a new one by invoking the factory method while holding the write lock.
        /// </summary>
        /// <param name="match">Finds existing element with this match</param>
        /// <param name="addItemFactory">The method used to build a new item if no match is found</param>
        /// <param name="updateItemAction">The method used to update the item</param>
        /// <param name="wasAdded">If an element was added or updated</param>
        /// <returns>The item which either: has been updated, or was added</returns>
        public T AddOrUpdate(Predicate<T> match, Func<T> addItemFactory, Action<T> updateItemAction, out bool wasAdded)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            return AddOrUpdate(() => Items.FindIndex(match), addItemFactory, updateItemAction, out wasAdded);
        }

        protected T AddOrUpdate(Func<int> find, Func<T> addItemFactory, Action<T> updateItemAction, out bool wasAdded)
        {
            if (addItemFactory == null)
            {
                throw new ArgumentNullException(nameof(addItemFactory));
            }

            if (updateItemAction == null)
            {
                throw new ArgumentNullException(nameof(updateItemAction));
            }

            using (WriteLock())
            {
                var i = find();
                if (i >= 0)
                {
                    // The found instance is changed in place and its slot is never reassigned, so
                    // the same instance is returned.
                    var item = Items[i];
                    updateItemAction(item);
                    wasAdded = false;
                    return item;
                }

                var newItem = addItemFactory();
                Add(newItem);
                wasAdded = true;
                return newItem;
            }
        }

        /// <summary>
        /// Copies all the items to an array and clears the list, atomically
        /// </summary>
        /// <returns>All the items prior to the clear</returns>
        public T[] CopyAndClear()
        {
            // The copy and the clear share one lock, so nothing added in between can be lost. An
            // empty list gives an empty array.
            using (WriteLock())
            {
                var copy = ToArray();
                ClearItems();
                return copy;
            }
        }

        /// <summary>
        /// Removes all elements that match the predicate and returns the removed values as a list.
        /// </summary>
        /// <param name="match">Delegate that defines the conditions of the elements to remove.</param>
        /// <returns>A list of all the removed items</returns>
        public List<T> FindAndRemoveAll(Predicate<T> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            var removedItems = new List<T>();
            using (WriteLock())
            {
                // Each match is removed on its own, and i steps back because later items shift
                // down. Example: with [a, b, c] and a, b matching, a is removed at 0, i returns to
                // 0, and b is checked there next.
                for (var i = 0; i < Items.Count; ++i)
                {
                    var item = Items[i];
                    if (!match(item)) continue;
                    RemoveItem(i);
                    removedItems.Add(item);
                    i--;
                }

                return removedItems;
            }
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified
        /// predicate, and returns that element, or it adds a new one and returns that.
        /// </summary>
        /// <param name="match">The Predicate that defines the conditions of the element to search for.</param>
        /// <param name="item">The default item to add if a match is not found</param>
        /// <returns>The element, or an added item found by the predicate</returns>
        public T FindOrAdd(Predicate<T> match, T item)
        {
            var wasAdded = false;
            return FindOrAdd(match, () => item, out wasAdded);
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified
        /// predicate, and returns that element, or it adds a new one and returns that.
        /// </summary>
        /// <param name="match">The Predicate that defines the conditions of the element to search for.</param>
        /// <param name="item">The default item to add if a match is not found</param>
        /// <param name="wasAdded">If an element was added</param>
        /// <returns>The element, or an added item found by the predicate</returns>
        public T FindOrAdd(Predicate<T> match, T item, out bool wasAdded)
        {
            return FindOrAdd(match, () => item, out wasAdded);
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified
        /// predicate, and returns that element, or it adds a new one and returns that.
        /// </summary>
        /// <param name="match">The Predicate that defines the conditions of the element to search for.</param>
        /// <param name="itemFactory">The factory method used to create a new item, which is added if a match is not found</param>
        /// <returns>The element, or a new the item returned by the factory method which is added if a match is not found</returns>
        public T FindOrAdd(Predicate<T> match, Func<T> itemFactory)
        {
            var wasAdded = false;
            return FindOrAdd(match, itemFactory, out wasAdded);
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified
        /// predicate, and returns that element, or it adds a new one and returns that.
        /// </summary>
        /// <param name="match">The Predicate that defines the conditions of the element to search for.</param>
        /// <param name="itemFactory">The factory method used to create a new item, which is added if a match is not found</param>
        /// <param name="wasAdded">If an element was added</param>
        /// <returns>The element, or a new the item returned by the factory method which is added if a match is not found</returns>
        public T FindOrAdd(Predicate<T> match, Func<T> itemFactory, out bool wasAdded)
        {
            // A null match is not checked here; List.FindIndex throws ArgumentNullException inside
            // the lock.
            using (WriteLock())
            {
                var idx = Items.FindIndex(match);
                wasAdded = idx < 0;
                // The factory runs only when nothing matches, and its item is appended at the end.
                if (wasAdded)
                {
                    idx = Items.Count;
                    InsertItem(idx, itemFactory());
                }
                // Reads the item back from the list, so the result is whatever is stored at that
                // index.
                return Items[idx];
            }
        }

        /// <summary>
        /// Removes all the elements that match the conditions defined by the specified
        /// predicate.
        /// </summary>
        /// <param name="match">The Predicate that defines the conditions of the elements to remove.</param>
        /// <returns>The number of elements that were removed</returns>
        public int RemoveAll(Predicate<T> match)
        {
            // Returns the number of items removed, which is 0 when nothing matched.
            return FindAndRemoveAll(match).Count;
        }

        /// <summary>
        /// Truncates from <paramref name="count"/> to the end.
        /// </summary>
        /// <param name="count">The number to truncate from</param>
        public void Truncate(int count)
        {
            using (WriteLock())
            {
                // count is the number of items kept. Removing from the end keeps lower indices
                // stable. Example: 5 items with count 2 removes indices 4, 3 and 2. A count at or
                // above Items.Count removes nothing.
                for (var i = Items.Count - 1; i >= count; --i)
                {
                    RemoveItem(i);
                }
            }
        }
    }
}
