/*
 * Named lock built on the monitor of the lock object itself, with an optional default timeout;
 * Timeout.Infinite makes TryEnter wait until the lock is free.
 */
using System.Threading;

namespace Dratavo.Common.Threading
{
    public sealed class SmartLock : LockManager.Lock
    {
        public SmartLock(string name, int defaultTimeout = Timeout.Infinite) : base(name, defaultTimeout) { }

        protected override bool EnterImpl(int millisecondsTimeout)
        {
            return System.Threading.Monitor.TryEnter(this, millisecondsTimeout);
        }

        protected override void ExitImpl()
        {
            System.Threading.Monitor.Exit(this);
        }
    }
}
