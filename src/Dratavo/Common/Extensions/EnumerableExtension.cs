using System;
using System.Linq;
using System.Collections.Generic;

namespace Dratavo.Common.Extensions
{
	public static class EnumerableExtension
	{
		/// <summary>
		/// Assumes the collection is sorted and tests if the value is within it.
		/// </summary>
		/// <typeparam name="T">Array of</typeparam>
		/// <param name="sortedArray">Assumed sorted array</param>
		/// <param name="value">Item to search for</param>
		/// <returns>True if the item is found in the array, False otherwise</returns>
		public static bool SortedArrayContains<T>(this T[] sortedArray, T value)
		{
			// The result only holds if the array is sorted by the same default comparer.
			int result = Array.BinarySearch(sortedArray, value);
			return result >= 0; // non negative results mean the search was successful
		}

		public static T PickRandom<T>(this IEnumerable<T> source)
		{
			// Single throws when source is empty.
			return source.PickRandom(1).Single();
		}

		public static IEnumerable<T> PickRandom<T>(this IEnumerable<T> source, int count)
		{
			return source.Shuffle().Take(count);
		}

		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
		{
			// Each element gets a random key, and the sort is deferred, so every enumeration gives
			// a new order.
			return source.OrderBy(x => Guid.NewGuid());
		}

		public static double StdDev<T>(this IEnumerable<T> values, Func<T, double> selector)
		{
			return values.Select(selector).StdDev();
		}

		public static double StdDev(this IEnumerable<double> values)
		{
			double[] data = values.ToArray();
			int n = data.Count();
			// Zero or one value gives 0 rather than NaN or an exception.
			if (n <= 1)
			{
				return 0;
			}
			// The sum is divided by n, so this is the population deviation: {2, 4} gives avg 3 and
			// sqrt((1 + 1) / 2) = 1.
			double avg = data.Average();

			// Compute the Standard Deviation of our sample
			return Math.Sqrt(data.Sum(d => (d - avg) * (d - avg)) / n);
		}

		public static TimeSpan StdDev(this IEnumerable<TimeSpan> values)
		{
			return TimeSpan.FromMilliseconds(values.StdDev(v => v.TotalMilliseconds));
		}

		public static TimeSpan Average(this IEnumerable<TimeSpan> values)
		{
			// Throws on an empty sequence.
			return TimeSpan.FromMilliseconds(values.Average(v => v.TotalMilliseconds));
		}

		public static IEnumerable<Tuple<T, T>> Pairs<T>(this IEnumerable<T> items)
		{
			return items.Pairs(Tuple.Create);
		}

		public static IEnumerable<TContainer> Pairs<T, TContainer>(this IEnumerable<T> items, Func<T, T, TContainer> encapsulate)
		{
			var itemsArray = items.ToArray();
			// Each item is paired with its successor: [a, b, c] gives (a, b), (b, c). Fewer than
			// two items gives nothing.
			return itemsArray.Zip(itemsArray.Skip(1), encapsulate);
		}

		public static IEnumerable<T> ConcatSingle<T>(this IEnumerable<T> items, T item)
		{
			return items.Concat(new T[] { item });
		}

		/// <summary>
		/// This is a non-generic overload, so IsEmpty also works on untyped collections.
		/// </summary>
		public static Boolean Any(this System.Collections.IEnumerable items)
		{
			return Enumerable.Any(items.Cast<Object>());
		}

		public static Boolean IsEmpty<T>(this IEnumerable<T> items)
		{
			return !items.Any();
		}

		public static Boolean IsEmpty(this System.Collections.IEnumerable items)
		{
			return !items.Any();
		}

		public static T RandomOrDefault<T>(this IEnumerable<T> items, Random random)
		{
			return items.ToArray().RandomOrDefault(random);
		}

		private static T RandomOrDefault<T>(this T[] items, Random random)
		{
			// An empty array gives default(T) instead of throwing. Next(n) picks an index from 0
			// to n - 1.
			return items.Any()
				? items[random.Next(items.Count())]
				: default(T);
		}

		public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> items, Int32 count)
		{
			return items.ToArray().TakeLast(count);
		}

		public static IEnumerable<T> TakeLast<T>(this T[] items, Int32 count)
		{
			// A count at or above the length returns the whole array. With length 5 and count 2,
			// the first 3 are skipped.
			return items
				.Skip(Math.Max(0, items.Count() - count))
				.Take(count);
		}

		/// <summary>
		/// Determines which items in <paramref name="originalItems"/> are no longer in <paramref name="newItems"/> based on equality of the key
		/// </summary>
		public static IEnumerable<TItem> ItemsRemoved<TItem, TKey>(this IEnumerable<TItem> originalItems, IEnumerable<TItem> newItems, Func<TItem, TKey> keySelector)
		{
			// Swapping the two arguments turns "added" into "removed".
			return newItems.ItemsAdded(originalItems, keySelector); // Reverse it
		}

		/// <summary>
		/// Determines which items in <paramref name="newItems"/> are not in <paramref name="originalItems"/> based on equality of the key
		/// </summary>
		public static IEnumerable<TItem> ItemsAdded<TItem, TKey>(this IEnumerable<TItem> originalItems, IEnumerable<TItem> newItems, Func<TItem, TKey> keySelector)
		{
			// Except returns distinct results, so items sharing a key in newItems come out once.
			return newItems.Except(
				originalItems,
				new KeyComparer<TItem, TKey>(keySelector)
			);
		}

		/// <summary>
		/// Compares items by the key that keySelector picks.
		/// </summary>
		private class KeyComparer<TItem, TKey> : IEqualityComparer<TItem>
		{
			private readonly Func<TItem, TKey> _keySelector;
			private readonly IEqualityComparer<TKey> _comparer = EqualityComparer<TKey>.Default;

			public KeyComparer(Func<TItem, TKey> keySelector)
			{
				this._keySelector = keySelector;
			}

			public Boolean Equals(TItem x, TItem y)
			{
				return _comparer.Equals(_keySelector(x), _keySelector(y));
			}

			public Int32 GetHashCode(TItem obj)
			{
				return _comparer.GetHashCode();
			}
		}

		/// <summary>
		/// Removes items from the IEnumerable with are are not found in the keys list.
		/// </summary>
		/// <typeparam name="TItem">IEnumerable type</typeparam>
		/// <typeparam name="TKey">TKey type</typeparam>
		/// <param name="items">IEnumerable to cull</param>
		/// <param name="keySelector">Selects the key from a TItem.</param>
		/// <param name="keys">The keys we want to retain.</param>
		public static IEnumerable<TItem> Intersect<TItem, TKey>(this IEnumerable<TItem> items, Func<TItem, TKey?> keySelector, IEnumerable<TKey> keys)
			where TKey : struct
		{
			var keysToCompare = keys.ToList(); //Ensure no deferred execution
			// Items whose key is null are dropped.
			return items
				.Select(item => new { item = item, itemKey = keySelector(item) })
				.Where(a => a.itemKey != null)
				.Where(a => keysToCompare.Contains(a.itemKey.Value))
				.Select(a => a.item);
		}

		/// <summary>
		/// Removes items from the IEnumerable with are are not found in the keys list.
		/// </summary>
		/// <typeparam name="TItem">IEnumerable type</typeparam>
		/// <typeparam name="TKey">TKey type</typeparam>
		/// <param name="items">IEnumerable to cull</param>
		/// <param name="keySelector">Selects the key from a TItem.</param>
		/// <param name="keys">The keys we want to retain.</param>
		public static IEnumerable<TItem> Intersect<TItem, TKey>(this IEnumerable<TItem> items, Func<TItem, TKey> keySelector, IEnumerable<TKey> keys)
		{
			var keysToCompare = keys.ToList(); //Ensure no deferred execution
			return items.Where(i => keysToCompare.Contains(keySelector(i)));
		}

		/// <summary>
		/// Zip two enumerables and return a tuple out of the same size.
		/// </summary>
		public static IEnumerable<Tuple<TFirst, TSecond>> Zip<TFirst, TSecond>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second)
		{
			return first.Zip(second, (f, s) => new Tuple<TFirst, TSecond>(f, s));
		}

		/// <summary>
		/// Given two enumerable of the same type, zip then and call a delegate with the pair.
		/// Usefull for setting properties from a read.
		/// </summary>
		public static void ZipApply<TFirst, TSecond>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Action<TFirst, TSecond> applicator)
		{
			// Stops at the end of the shorter sequence.
			foreach (var pair in first.Zip(second))
			{
				applicator(pair.Item1, pair.Item2);
			}
		}

		public static IEnumerable<T> ExceptItem<T>(this IEnumerable<T> items, T exceptItem)
		{
			// Removes every item equal to exceptItem, not just the first one.
			return items.Where(i => !EqualityComparer<T>.Default.Equals(i, exceptItem));
		}

		public static IEnumerable<T> ConcatItem<T>(this IEnumerable<T> items, T item)
		{
			foreach (var current in items)
			{
				yield return current;
			}

			yield return item;
		}

		public static IEnumerable<T> Traverse<T>(this IEnumerable<T> roots) where T : IChildren<T>
		{
			return roots.SelectMany(r => r.Traverse());
		}

		public static IEnumerable<T> TraverseInOrder<T, TKey>(this IEnumerable<T> roots, Func<T, TKey> orderKeySeletor) where T : IChildren<T>
		{
			return roots.SelectMany(r => r.TraverseInOrder(orderKeySeletor));
		}

		public static IEnumerable<T> Traverse<T>(this T root) where T : IChildren<T>
		{
			return root.Traverse(r => r.Children);
		}

		public static IEnumerable<T> TraverseInOrder<T, TKey>(this T root, Func<T, TKey> orderKeySeletor) where T : IChildren<T>
		{
			return root.Traverse(r => r.Children.OrderByDescending(orderKeySeletor));
		}

		public static IEnumerable<T> Traverse<T>(this IEnumerable<T> roots, Func<T, IEnumerable<T>> getChildren)
		{
			return roots.SelectMany(r => r.Traverse(getChildren));
		}

		/// <summary>
		/// Depth-first pre-order on an explicit stack, so deep trees don't grow the call stack.
		/// Children come out in reverse push order. A cycle in getChildren never ends.
		/// </summary>
		public static IEnumerable<T> Traverse<T>(this T root, Func<T, IEnumerable<T>> getChildren)
		{
			var stack = new Stack<T>();
			stack.Push(root);
			while (stack.Count > 0)
			{
				var current = stack.Pop();
				yield return current;

				foreach (var child in getChildren(current))
				{
					stack.Push(child);
				}
			}
		}

		public static ImmutableTreeNode<T>[] ProduceTrees<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector, Func<T, TKey> parentKeySelector, TKey rootKey = default(TKey)) where TKey : IEquatable<TKey>
		{
			return items.ProduceTrees(keySelector, parentKeySelector, rootKey, depth: 0);
		}

		private static ImmutableTreeNode<T>[] ProduceTrees<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector, Func<T, TKey> parentKeySelector, TKey rootKey, Int32 depth) where TKey : IEquatable<TKey>
		{
			// Roots are items whose parent key equals rootKey, which is default(TKey) unless
			// given. Each node rescans all of items, so pass a materialized collection.
			return items.Where(x => EqualityComparer<TKey>.Default.Equals(parentKeySelector(x), rootKey)).Select(x =>
			{
				var itemKey = keySelector(x);
				// An item that is its own parent gets no children, which stops endless recursion
				// on it.
				var children = !EqualityComparer<TKey>.Default.Equals(parentKeySelector(x), itemKey)
					? items.ProduceTrees(keySelector, parentKeySelector, itemKey, depth + 1)
					: new ImmutableTreeNode<T>[]{};

				return new ImmutableTreeNode<T>(x, children.ToArray(), depth);
			}).ToArray();
		}

		/// <summary>
		/// A negative index or index == Length is out of range.
		/// </summary>
		public static Boolean IsIndexInRange<T>(this T[] items, Int32 index)
		{
			return index >= 0 && index < items.Length;
		}
	}
}
