/*
 * Holds Action<T> handlers weakly. Add wraps each handler, Remove drops one match, and Invoke
 * first prunes entries whose target is gone, then calls a snapshot, with the list itself as the
 * lock.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Bindings
{
    /// <summary>
    /// An event of Action&lt;T&gt; handlers held weakly: a handler whose target has been collected
    /// is dropped on the next Invoke.
    /// </summary>
    public class WeakEventAction<T>
    {
        private readonly List<WeakDelegate<T>> _handlers = new List<WeakDelegate<T>>();

        public void Add(Action<T> handler)
        {
            if (handler == null)
                return;
            lock (_handlers)
                _handlers.Add(new WeakDelegate<T>(handler));
        }

        public void Remove(Action<T> handler)
        {
            if (handler == null)
                return;
            lock (_handlers)
            {
                // A match is the same method on the same target object, and only the first is
                // removed, so a handler added twice needs two removes.
                int index = _handlers.FindIndex(h => h.Method == handler.Method && ReferenceEquals(h.Target, handler.Target));
                if (index >= 0)
                    _handlers.RemoveAt(index);
            }
        }

        public void Invoke(T value)
        {
            WeakDelegate<T>[] handlers;
            lock (_handlers)
            {
                _handlers.RemoveAll(h => !h.IsAlive);
                // The copy lets handlers run outside the lock, so a handler may call Add or Remove
                // during Invoke.
                handlers = _handlers.ToArray();
            }
            foreach (WeakDelegate<T> handler in handlers)
                handler.TryInvoke(value);
        }
    }
}
