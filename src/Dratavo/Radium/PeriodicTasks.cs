/*
 * Runs one implementation's DoTasksAsync on a one-second timer that stays idle until StartTimer.
 * It also provides PeriodicTask, whose IsDue compares milliseconds gathered from
 * Environment.TickCount with its Interval. Each tick turns the timer off, awaits the
 * implementation, logs any exception and turns the timer back on, so runs never overlap. Exit
 * turns the timer off and detaches the handler.
 */
using Dratavo.Logging;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace Dratavo.Radium
{
    public class PeriodicTask
    {
        /// <summary>
        /// Starts at uint.MaxValue, about 49.7 days in milliseconds, so the first IsDue call is
        /// true for any ordinary Interval.
        /// </summary>
        private long _elapsed = uint.MaxValue;
        private Action _runAction;
        private Func<Task> _runActionAsync;
        private TimeSpan _interval;
        private Func<bool> _shouldRunTask;
        private int _order;
        private int _lastTickCount;

        public Action RunAction
        {
            get { return _runAction; }
            set { _runAction = value; }
        }

        public Func<Task> RunActionAsync
        {
            get { return _runActionAsync; }
            set { _runActionAsync = value; }
        }

        public TimeSpan Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        public Func<bool> ShouldRunTask
        {
            get { return _shouldRunTask; }
            set { _shouldRunTask = value; }
        }

        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        public bool IsDue()
        {
            int currentTickCount = Environment.TickCount;
            // The int difference wraps before the uint cast, so a TickCount rollover still adds
            // the true gap. Example: last is int.MaxValue - 10 and current is int.MinValue + 5,
            // which adds 16.
            _elapsed += (uint)(currentTickCount - _lastTickCount);
            _lastTickCount = currentTickCount;

            // TimeSpan.Ticks is a long, so the multiplication below must be done with longs
            // Also, Interval is already conveniently in Ticks (TimeSpans).
            // This comparison only returns true when the difference between now
            // and the last time the task was run is at least the Interval
            return (_elapsed * TimeSpan.TicksPerMillisecond) >= Interval.Ticks;
        }

        /// <summary>
        /// Later IsDue calls count from here. With a 5 s Interval, IsDue turns true once 5000 ms
        /// have passed, because 5000 × 10,000 = 50,000,000 ticks.
        /// </summary>
        public void RestartTimer()
        {
            _elapsed = 0;
            _lastTickCount = Environment.TickCount;
        }
    }

    public class PeriodicTasks
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Created with 250 ms, but SetupUpdateTimer sets it to 1000 ms before it can start.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(250);


        private bool IsBusy { get; set; }

        public BasePeriodicTaskImplementation Implementation { get; set; }

        public PeriodicTasks(ILogger logger, BasePeriodicTaskImplementation basePeriodicTaskImplementation)
        {
            SetupUpdateTimer();

            _logger = logger;
            Implementation = basePeriodicTaskImplementation;
        }

        public void StartTimer()
        {
            if (!_timer.Enabled)
            {
                _timer.Enabled = true;
            }
        }

        private void SetupUpdateTimer()
        {
            _timer.Interval = (int)TimeSpan.FromSeconds(1).TotalMilliseconds;
            _timer.Elapsed += Timer_Elapsed;
        }

        public void Exit()
        {
            _logger.Info("Shutting down periodic tasks");
            Shutdown();
        }

        private void Shutdown()
        {
            try
            {
                if (_timer != null)
                {
                    _logger.Info("Disabling periodic timers");
                    _timer.Enabled = false;
                    // Once the handler is detached, a later StartTimer enables the timer but no
                    // tick reaches the implementation.
                    _timer.Elapsed -= Timer_Elapsed;
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, "An error occurred while shutting down the periodic tasks");
            }
        }

        /// <summary>
        /// This is async void, so nothing awaits it; both catch blocks log instead of letting an
        /// exception leave the handler.
        /// </summary>
        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // Turning the timer off stops new ticks during the await. IsBusy, cleared in
                // finally, turns away a tick that was already dispatched.
                _timer.Enabled = false;
                IsBusy = true;

                try
                {
                    await DoPeriodicTasksAsync();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "An error occurred while executing periodic tasks");
                }
                finally
                {
                    IsBusy = false;
                }

                // Re-enabling only after the run makes the next tick come about one second after
                // the run ends.
                _timer.Enabled = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occurred while executing periodic tasks");
            }
        }

        private async Task DoPeriodicTasksAsync()
        {
            await Implementation.DoTasksAsync();
        }
    }
}
