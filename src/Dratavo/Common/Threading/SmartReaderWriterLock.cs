/*
 * Splits one ReaderWriterLockSlim into two named locks, a writer and a reader, exposed as separate
 * LockManager.Lock objects that share it. When a reader times out it flags the writer, and the
 * writer's next release logs an error with how long it held the lock and a stack trace. Read
 * failures are reported with the writer named as the blocker.
 */
using System.Threading;
using Dratavo.Logging;

namespace Dratavo.Common.Threading
{
    /// <summary>
    /// Writer and Reader are null in a default-initialized value; only this constructor sets them.
    /// </summary>
    public struct SmartReaderWriterLock
    {
        private readonly WriterLock _writer;
        private readonly ReaderLock _reader;

        public WriterLock Writer => _writer;

        public ReaderLock Reader => _reader;

        public SmartReaderWriterLock(string name,
            int defaultReaderTimeout = Timeout.Infinite,
            int defaultWriterTimeout = Timeout.Infinite,
            LockRecursionPolicy recursionPolicy = LockRecursionPolicy.SupportsRecursion)
        {
            ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(recursionPolicy);

            _writer = new WriterLock(rwLock, name + ".Writer", defaultWriterTimeout);
            _reader = new ReaderLock(rwLock, name + ".Reader", defaultReaderTimeout, _writer);
        }

        public sealed class WriterLock : LockManager.Lock
        {
            private readonly ReaderWriterLockSlim _rwLock;

            internal volatile bool LockTimedOut; // Volatile is fine, this is a Reader-Writer lock so only one thread is setting

            // Reads are fine from any thread (writer holds lock)

            private readonly System.Diagnostics.Stopwatch _timer = new System.Diagnostics.Stopwatch();

            internal WriterLock(ReaderWriterLockSlim rwLock, string name, int defaultTimeout) : base(name, defaultTimeout)
            {
                _rwLock = rwLock;
            }

            protected override bool EnterImpl(int millisecondsTimeout)
            {
                // The timer restarts only on a successful entry, so at exit ElapsedMilliseconds is
                // how long this hold lasted.
                var ok = _rwLock.TryEnterWriteLock(millisecondsTimeout);
                if (ok)
                    _timer.Restart();
                return ok;
            }

            protected override void ExitImpl()
            {
                // The flag is read before releasing and cleared after, so a reader timeout
                // recorded during this hold is logged once, at its end.
                var logIt = LockTimedOut;
                _rwLock.ExitWriteLock();
                LockTimedOut = false;
                if (logIt)
                {
                    // Skips this method and its caller and includes file and line data, so the
                    // trace starts further out in the releasing code.
                    var stackTrace = new System.Diagnostics.StackTrace(2, true);
                    Logger.Error($"Lock timeout detected while write lock was held for {_timer.ElapsedMilliseconds}ms",
                        new { stackTrace });
                }
            }
        }

        public sealed class ReaderLock : LockManager.Lock
        {
            private readonly ReaderWriterLockSlim _rwLock;
            private readonly WriterLock _writer;

            internal ReaderLock(ReaderWriterLockSlim rwLock, string name, int defaultTimeout, WriterLock writer) : base(name, defaultTimeout)
            {
                _rwLock = rwLock;
                _writer = writer;
            }

            protected override bool EnterImpl(int millisecondsTimeout)
            {
                var ok = _rwLock.TryEnterReadLock(millisecondsTimeout);
                if (!ok)
                    _writer.LockTimedOut = true;
                return ok;
            }

            protected override void ExitImpl()
            {
                _rwLock.ExitReadLock();
            }

            protected override void ReportLockFailure(int millisecondsTimeout, string callerFilePath, int callerLineNumber, LockManager.Lock blocker)
            {
                base.ReportLockFailure(millisecondsTimeout, callerFilePath, callerLineNumber, _writer);
            }
        }
    }
}
