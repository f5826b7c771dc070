/*
 * Wraps System.Timers.Timer as a restartable one-shot timer. Each Start discards any current timer
 * and creates a new non-repeating one for Interval; its Elapsed raises Tick with null arguments on
 * a pool thread, then stops the timer unless a newer Start has replaced it. Stop disposes the
 * current timer and clears IsEnabled.
 */
using Ixvevo.WsdDiscovery.Interfaces;
using System;
using System.Timers;

namespace Ixvevo.WsdDiscovery.Facades
{
    public sealed class WsdTimer : IWsdTimer
    {
        private System.Timers.Timer _timer;
        // Start, Stop and the end of Timer_Elapsed run on different threads and share _timer.
        private readonly object _sync = new object();

        public object Tag { get; set; }

        /// <summary>
        /// Read only by Start, so a change does not affect a running timer; TotalMilliseconds must
        /// be above zero and no more than Int32.MaxValue, or the Timer constructor throws.
        /// </summary>
        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler<object> Tick;

        public void Start()
        {
            lock (_sync)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Dispose();
                }

                // AutoReset false gives exactly one Elapsed per Start.
                _timer = new System.Timers.Timer(Interval.TotalMilliseconds)
                {
                    AutoReset = false
                };

                _timer.Elapsed += Timer_Elapsed;
                _timer.Start();

                IsEnabled = true;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Tick is raised outside the lock, so Start or Stop on other threads are not held up
            // while handlers run.
            if (Tick != null)
            {
                Tick(this, null);
            }

            // A Start made during or after Tick has replaced the timer that fired; that one runs on.
            lock (_sync)
            {
                if (sender == _timer)
                {
                    // Stop takes _sync again on this thread, which Monitor allows because the lock
                    // is re-entrant.
                    Stop();
                }
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }
                IsEnabled = false;
            }
        }
    }
}
