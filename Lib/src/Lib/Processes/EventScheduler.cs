using System;
using System.Threading;

namespace Lib.Processes {
	/// <summary>
	/// Raises ElapsedEvent every interval (isRepeat) or once, counted from the last ReStart; it does not run before one.
	/// </summary>
	public class EventScheduler {
		private readonly TimeSpan _interval;
		private readonly bool _isRepeat;
		private readonly Timer _timer;
		private int _isRunning;

		public event EventHandler ElapsedEvent;

		public EventScheduler(double intervalSeconds, bool isRepeat) {
			_interval = TimeSpan.FromSeconds(intervalSeconds);
			_isRepeat = isRepeat;
			// No due time is given, so the timer stays idle until ReStart.
			_timer = new Timer(OnTimer);
		}

		public void ReStart() {
			// Change resets the countdown, so a ReStart before the tick postpones it by a full
			// interval.
			_timer.Change(_interval, _isRepeat ? _interval : Timeout.InfiniteTimeSpan);
		}

		public void Stop() {
			_timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
		}

		private void OnTimer(object state) {
			// a slow handler makes the next ticks skip rather than pile up
			if(Interlocked.Exchange(ref _isRunning, 1) == 1)
				return;
			try {
				ElapsedEvent?.Invoke(this, EventArgs.Empty);
			} finally {
				// Cleared in finally, so a throwing handler does not block all later ticks.
				Interlocked.Exchange(ref _isRunning, 0);
			}
		}
	}
}
