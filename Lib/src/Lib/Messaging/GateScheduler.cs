using System;
using Lib.Processes;

namespace Lib.Messaging {
	/// <summary>
	/// The recording gate: Restart opens it (or keeps it open) for the given seconds; when they pass
	/// without another Restart it closes, counts the closed scene and raises ClosedEvent.
	/// </summary>
	public class GateScheduler {
		private readonly EventScheduler _scheduler;
		private readonly object _lock = new object();
		private bool _isOpen;
		private long _closeCounter;

		public event EventHandler<CloseEventArgs> ClosedEvent;

		public GateScheduler(double openSeconds, bool isRepeat) {
			_scheduler = new EventScheduler(openSeconds, isRepeat);
			_scheduler.ElapsedEvent += OnElapsed;
		}

		public bool IsOpen {
			get { lock(_lock) { return _isOpen; } }
		}

		public long CloseCounter {
			get { lock(_lock) { return _closeCounter; } }
		}

		public void Restart() {
			lock(_lock) {
				_isOpen = true;
				// ReStart counts the open time again from now, so each Restart while the gate is
				// open pushes the close further out.
				_scheduler.ReStart();
			}
		}

		public void ResetCounter() {
			lock(_lock) {
				_closeCounter = 0;
			}
		}

		private void OnElapsed(object sender, EventArgs e) {
			CloseEventArgs args;
			lock(_lock) {
				// A tick that arrives after the gate closed, whether a repeat or one already under
				// way, is ignored, so each open period is counted only once.
				if(!_isOpen)
					return;
				_isOpen = false;
				_scheduler.Stop();
				args = new CloseEventArgs { OldValue = _closeCounter, NewValue = _closeCounter + 1 };
				_closeCounter++;
			}
			// Raised outside the lock, so a slow handler does not block Restart on other threads.
			ClosedEvent?.Invoke(this, args);
		}
	}

	public class CloseEventArgs : EventArgs {
		public long OldValue { get; set; }
		public long NewValue { get; set; }
	}
}
