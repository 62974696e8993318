/*
 * Flattens a tree depth-first in pre-order: each item is yielded before its descendants, lazily,
 * through nested iterators.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.Extensions
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> SelectNestedChildren<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector,bool onlyDirectChild = false)
        {
            foreach (var subItem in source)
            {   
                yield return subItem;
                if (!onlyDirectChild)
                {
                    // onlyDirectChild isn't passed on, so it affects only the top level; when it
                    // is true, just the source items come out and selector is never called.
                    // selector must return a non-null sequence.
                    foreach (var item in SelectNestedChildren(selector(subItem), selector))
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}
