using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Common.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Uses | rather than || so every item is still tried after one removal succeeds. Each item
        /// removes only its first equal occurrence, and the result is true if any removal happened.
        /// </summary>
        public static bool RemoveRange<T>( this List<T> items, params T[] itemsToRemove ) {
            if ( itemsToRemove is null ) {
                return false;
            }

            return itemsToRemove.Aggregate( false, ( current, item ) => current | items.Remove( item ) );
        }

        /// <summary>
        /// ToArray runs first because removing while the Where query is still walking the list
        /// would throw. Removal then goes by equality, one occurrence per match.
        /// </summary>
        public static bool RemoveWhere<T>( this List<T> items, Func<T, bool> predicate ) {
            T[] itemsToRemove = items.Where( predicate ).ToArray();
            items.RemoveRange( itemsToRemove );
            return itemsToRemove.Any();
        }

        /// <summary>
        /// Checks whether or not the given list has the supplied index.
        /// </summary>
        /// <param name="items">The <see cref="List{T}"/> being checked.</param>
        /// <param name="index">The index to check.</param>
        /// <returns><see langword="true"/> if the list contains the index; <see langword="false"/> otherwise.</returns>
        public static bool IsIndexInRange( this IList items, int index )
            => index >= 0 && index < items.Count;

        /// <summary>
        /// Checks whether or not the given list has the supplied index.
        /// </summary>
        /// <typeparam name="T">An arbitrary type.</typeparam>
        /// <param name="items">The <see cref="List{T}"/> being checked.</param>
        /// <param name="index">The index to check.</param>
        /// <returns><see langword="true"/> if the list contains the index; <see langword="false"/> otherwise.</returns>
        public static bool IsIndexInRange<T>( this List<T> items, int index )
            => index >= 0 && index < items.Count;

        /// <summary>
        /// Grabs the value at the given index of the given list, even if the index is outside the bounds of the list (effectively acting like a <see langword="try"/>/<see langword="catch"/>).
        /// </summary>
        /// <typeparam name="T">An arbitrary type that has a <see langword="class"/> constraint on it.</typeparam>
        /// <param name="items">The <see cref="List{T}"/> from which the value will be aquired.</param>
        /// <param name="index">The index of the value being aquired (if it exists).</param>
        /// <returns>The value result (or <see langword="null"/>).</returns>
        public static T TryGetValueAt<T>( this List<T> items, int index ) where T : class
            => items.IsIndexInRange( index ) ? items[index] : default;

        /// <summary>
        /// An out-of-range index gives null, so a stored default such as 0 can still be told apart
        /// from a miss.
        /// </summary>
        public static T? TryGetPrimitiveValueAt<T>( this List<T> items, int index ) where T : struct
            => items.IsIndexInRange( index ) ? items[index] : (T?)null;

        /// <summary>
        /// Keys are positions, so ["a", "b"] becomes {0: "a", 1: "b"}. Null elements are kept as
        /// values.
        /// </summary>
        public static Dictionary<int, T> ToDictionary<T>( this IList<T> list ) {
            if ( list is null ) {
                throw new ArgumentNullException( nameof( list ) );
            }

            var dictionary = new Dictionary<int, T>( list.Count );
            for ( var i = 0; i < list.Count; i++ ) {
                dictionary[i] = list[i];
            }

            return dictionary;
        }
    }
}
