/*
 * Extends IList with two CacheOnly members: one runs an action, the other returns a function's
 * result.
 */
using System;
using System.Collections;

namespace Dratavo.Common.Interfaces
{
    public interface IVirtualizedList : IList
    {
        void CacheOnly(Action action);
        T CacheOnly<T>(Func<T> action); 
    }
}
