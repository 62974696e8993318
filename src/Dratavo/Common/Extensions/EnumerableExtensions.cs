using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Common.Extensions
{
	public static class EnumerableExtensions
	{
		public static bool Any(IEnumerable items)
		{
			return items.Cast<object>().Any();
		}

		public static bool IsEmpty<T>(IEnumerable<T> items)
		{
			return !items.Any();
		}
		
		public static async Task ForEachAsync<T>(this IEnumerable<T> source, 
			System.Func<T, Task> funcBody, 
			int maxDegreeOfParallelism = 5)
		{
			var currentlyProcessing = new List<Task>();

			// Asynchronously enumerating through a list and waiting for each method to complete is *slow*.
			// Approach inspired by http://stackoverflow.com/a/25877042/13160 and https://msdn.microsoft.com/en-us/library/hh873173(v=vs.110).aspx
			foreach (var item in source)
			{
				// Start an element processing task and add it
				// to the list of currently processing tasks.
				var task = funcBody(item);
				// The task is already running when added, so at most maxDegreeOfParallelism run at
				// once.
				currentlyProcessing.Add(task);

				// Will we exceed MDOP if we do nothing?
				if (currentlyProcessing.Count >= maxDegreeOfParallelism)
				{
					// Yup. Wait for any to complete...
					var completedTask = await Task.WhenAny(currentlyProcessing);
					// ...and remove it from the list of currently processing tasks.
					currentlyProcessing.Remove(completedTask);
					await completedTask;
				}
			}

			// In the end, wait for remaining elements to complete.
			await Task.WhenAll(currentlyProcessing);
		}

		/// <summary>
		/// Splits items into chunks of chunkSize, e.g. 450 items with size 200 give chunks of 200,
		/// 200 and 50, and runs up to maxDegreeOfParallelism chunks at once.
		/// </summary>
		public static async Task ForEachChunkAsync<T>(this IEnumerable<T> source,
			System.Func<IEnumerable<T>, Task> funcBody,
			int chunkSize = 200,
			int maxDegreeOfParallelism = 5)
		{
			var chunkedItems = source.Chunk(chunkSize);
			await chunkedItems.ForEachAsync(funcBody, maxDegreeOfParallelism);
		}

		// Inspired by https://github.com/morelinq/MoreLINQ/blob/d1126ad518147f870ccf18b27959118ad8a13f12/MoreLinq/Chunk.cs
		private static IEnumerable<IEnumerable<T>> Chunk<T>(
			this IEnumerable<T> source,
			int chunkSize)
		{
			// Each chunk is a lazy Skip/Take over the source, so the source is enumerated again
			// for every chunk; a source that cannot be replayed or that changes meanwhile gives
			// wrong chunks.
			while (source.Any())
			{
				yield return source.Take(chunkSize);
				source = source.Skip(chunkSize);
			}
		}

		// Inspired by https://morelinq.github.io/2.8/ref/api/html/T_MoreLinq_MoreEnumerable.htm#DistinctBy
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
			System.Func<TSource, TKey> keySelector)
		{
			var seenKeys = new HashSet<TKey>();
			foreach (var element in source)
			{
				// The first element with each key wins; later ones with the same key are dropped.
				if (seenKeys.Add(keySelector(element)))
				{
					yield return element;
				}
			}
		}
	}
}
