using System;

namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// Helper for "Aggregate Reset"
    /// </summary>
    internal class ConcurrentActionLock
    {
        /// <summary>
        /// The counter is static, so every instance shares one count. Any instance's Down can fire
        /// its own callback when the shared count reaches zero.
        /// </summary>
        private static readonly ThreadCounterObject _counter = new ThreadCounterObject();

        private readonly Action _callback;

        public ConcurrentActionLock(Action callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Aggregate Reset Up
        /// </summary>
        public void UninstallTasksUp()
        {
            lock (_counter)
            {
                _counter.up();
            }
        }

        /// <summary>
        /// Aggregate Reset Down
        /// </summary>
        public void UninstallTasksDown()
        {
            // The decrement, the zero check and the callback run under one lock, so the callback
            // runs at most once for each time the count hits zero.
            lock (_counter)
            {
                _counter.down();

                //This part simulates a ManualReset to unblock
                if (!_counter.isLocked()) //Will be 0 when all threads are done
                {
                    _callback();
                }
            }
        }

        private class ThreadCounterObject
        {
            private int _count;

            public bool isLocked()
            {
                return _count > 0;
            }

            public void up()
            {
                _count++;
            }

            /// <summary>
            /// The count is clamped at zero, so extra Down calls cannot make the count negative and
            /// delay a later callback.
            /// </summary>
            public void down()
            {
                --_count;
                if (_count < 0)
                {
                    _count = 0;
                }
            }
        }
    }
}
