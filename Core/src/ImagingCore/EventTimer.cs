/*
 * One-shot countdown: each ResetEvent stops and restarts a System.Timers.Timer with AutoReset off,
 * so TimeIsUpEvent is raised once, raiseAfterSec seconds after the latest reset, on a thread-pool
 * thread.
 */
using System;
using System.Timers;

namespace Core.ImagingCore
{
    public class EventTimer
    {
        Timer _timer;

        public EventTimer(int raiseAfterSec)
        {
            _timer = new Timer();
            // Interval is in milliseconds, so 5 seconds becomes 5000.
            _timer.Interval = raiseAfterSec * 1000;
            _timer.Elapsed += OnElapsedEvent;
            _timer.AutoReset = false;
            _timer.Enabled = false;
        }

        public event EventHandler<EventArgs> TimeIsUpEvent;

        public void ResetEvent()
        {
            _timer.Stop();
            _timer.Start();
        }

        void OnElapsedEvent(object sender, ElapsedEventArgs e)
        {
            TimeIsUpEvent(sender, new EventArgs());
        }
    }
}
