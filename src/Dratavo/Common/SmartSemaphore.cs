/*
 * Caps how many callers hold a section at once. Begin waits up to the timeout for a slot and
 * returns a lock whose Dispose gives the slot back, so callers wrap it in using. If no slot frees
 * in time, Begin throws SemaphoreFullException instead of returning.
 */
using System;
using System.Threading;

namespace Dratavo.Common
{
    public class SmartSemaphore
    {
        readonly SemaphoreSlim _semaphore;
        private readonly TimeSpan _timeout;

        public SmartSemaphore( int maximumEntries, int timeoutMilliseconds = 1000 )
        {
            // The initial count is maximumEntries, so up to that many callers can enter
            // at once.
            _semaphore = new SemaphoreSlim( maximumEntries, maximumEntries );
            _timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
        }

        public SemaphoreLock Begin()
        {
            if (!_semaphore.Wait(_timeout))
            {
                // The default 1000 ms timeout reads as "after 1 seconds".
                throw new SemaphoreFullException($"Failed to acquire semaphore lock, after {_timeout.TotalSeconds} seconds!");
            }
            return new SemaphoreLock( this );
        }

        protected void Release()
        {
            _semaphore.Release();
        }

        public class SemaphoreLock : IDisposable
        {
            readonly SmartSemaphore _parent;
            public SemaphoreLock( SmartSemaphore parent )
            {
                _parent = parent;
            }

            /// <summary>
            /// Each call releases one slot, so dispose a lock exactly once; releasing past
            /// maximumEntries makes SemaphoreSlim throw SemaphoreFullException.
            /// </summary>
            public void Dispose()
            {
                _parent.Release();
            }
        }
    }
}
