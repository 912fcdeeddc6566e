using System;
using System.Collections.Generic;
using System.Threading;

namespace Lib.Processors {
	/// <summary>
	/// Runs the added jobs one at a time, in the order they were added, on one worker thread.
	/// </summary>
	public class QueueProcessor {
		private readonly Queue<RunItem> _jobs = new Queue<RunItem>();
		private readonly object _lock = new object();
		private Thread _thread;
		private volatile bool _stop;

		public event EventHandler<Exception> ErrorEvent;

		// callers always pass (3, false); jobs are never dropped nor run side by side, whatever the numbers
		public QueueProcessor(int priority, bool isBackground) {
			ThreadManager.Register(this);
		}

		public void AddJob<T>(JobItem<T> job, bool isDeleteOthers = false) {
			lock(_lock) {
				// isDeleteOthers drops only the jobs still waiting, not the one that is running.
				if(isDeleteOthers)
					_jobs.Clear();
				_jobs.Enqueue(job);
				// Undoes an earlier Stop, so a thread that is still alive keeps serving instead of
				// returning.
				_stop = false;
				if(_thread == null || !_thread.IsAlive) {
					// started again by the next job after a Stop (ThreadManager.ReleaseAll)
					_thread = new Thread(Run) { IsBackground = true, Name = "QueueProcessor" };
					_thread.Start();
				}
				Monitor.Pulse(_lock);
			}
		}

		public void Stop() {
			Thread thread;
			lock(_lock) {
				_stop = true;
				_jobs.Clear();
				thread = _thread;
				Monitor.Pulse(_lock);
			}
			if(thread != null && thread != Thread.CurrentThread)
				thread.Join(2000);
		}

		private void Run() {
			while(true) {
				RunItem job;
				lock(_lock) {
					// A loop, not an if: Wait can return on a pulse meant for Stop or on a pulse
					// for a job another wake already took.
					while(!_stop && _jobs.Count == 0)
						Monitor.Wait(_lock);
					// A stop wins over queued jobs, and Stop has already cleared them.
					if(_stop)
						return;
					job = _jobs.Dequeue();
				}
				try {
					// Runs outside the lock, so a long job does not block AddJob or Stop.
					job.Run();
				} catch(Exception e) {
					try {
						ErrorEvent?.Invoke(this, e);
					} catch(Exception) {
						// the worker must outlive a failing error handler
					}
				}
			}
		}
	}
}
