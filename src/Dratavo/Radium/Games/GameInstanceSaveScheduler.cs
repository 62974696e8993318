/*
 * Batches save requests per game instance type. The first request starts a delayed run, later ones
 * just join a shared pending set, and the run saves each collected type once. One lock guards the
 * state, the set and the generation; saves run outside it, and types requested mid-save start a
 * new delay afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Logging;

namespace Dratavo.Radium.Games
{
    /// <summary>
    /// Coalesces rapid save requests (one per game instance type) into a single trailing-edge save.
    /// </summary>
    public sealed class GameInstanceSaveScheduler
    {
        private enum State { Idle, Scheduled, Saving }

        private readonly Action<Type> _save;
        private readonly int _delayMs;

        private readonly object _lock = new object();
        private readonly HashSet<Type> _pending = new HashSet<Type>();
        private State _state = State.Idle;
        /// <summary>
        /// Identifies the current timer. For example, Request, Cancel, Request makes generations 1
        /// and 2, so the first timer's Run(1) returns without saving.
        /// </summary>
        private int _generation;

        public GameInstanceSaveScheduler(Action<Type> save, int delayMs)
        {
            _save = save;
            _delayMs = delayMs;
        }

        public void Request(Type gameInstanceType)
        {
            lock (_lock)
            {
                _pending.Add(gameInstanceType);
                // While Scheduled or Saving, no new timer starts; the type just joins the set, and
                // the finally block in Run reschedules it.
                if (_state == State.Idle)
                    StartTimer();
            }
        }

        public void Cancel()
        {
            lock (_lock)
            {
                _pending.Clear();
                // A run already Saving is left alone: with the set cleared, its finally block
                // finds nothing pending and returns to Idle.
                if (_state == State.Scheduled)
                    _state = State.Idle;
            }
        }

        private void StartTimer()
        {
            var generation = _generation + 1;
            TaskEx.Delay(_delayMs, CancellationToken.None, _ => { Run(generation); }, null);

            _generation = generation;
            _state = State.Scheduled;
        }

        private void Run(int generation)
        {
            lock (_lock)
            {
                if (_state != State.Scheduled || generation != _generation)
                    return;
                _state = State.Saving;
            }

            try
            {
                Type[] toSave;
                lock (_lock)
                {
                    // Snapshot and clear under the lock so _save runs unlocked and new requests go
                    // into a fresh batch.
                    toSave = _pending.ToArray();
                    _pending.Clear();
                }

                foreach (var type in toSave)
                {
                    try
                    {
                        _save(type);
                    }
                    catch (Exception ex)
                    {
                        // Each type is caught separately, so one failing save does not skip the
                        // remaining types.
                        Logger.Error(ex, $"Failed to save game instances for: {type.FullName}");
                    }
                }
            }
            finally
            {
                lock (_lock)
                {
                    _state = State.Idle;
                    if (_pending.Count > 0)
                        StartTimer();
                }
            }
        }
    }
}
