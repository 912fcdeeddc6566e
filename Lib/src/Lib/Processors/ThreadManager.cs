/*
 * Workers are stored as weak references, so being registered here does not keep a worker alive,
 * and Register prunes collected entries before adding a new one. ReleaseAll copies the live
 * workers under the lock and calls Stop outside it, since each Stop may join a thread for up to 2
 * s.
 */
using System;
using System.Collections.Generic;
using Lib.Processes;

namespace Lib.Processors {
	/// <summary>
	/// Knows every worker (ProcessingBaseExt, QueueProcessor) and stops them all at shutdown.
	/// </summary>
	public static class ThreadManager {
		private static readonly List<WeakReference<object>> _workers = new List<WeakReference<object>>();
		private static readonly object _lock = new object();

		internal static void Register(object worker) {
			lock(_lock) {
				_workers.RemoveAll(w => !w.TryGetTarget(out _));
				_workers.Add(new WeakReference<object>(worker));
			}
		}

		public static void ReleaseAll() {
			var workers = new List<object>();
			lock(_lock) {
				foreach(var w in _workers)
					if(w.TryGetTarget(out object worker))
						workers.Add(worker);
			}
			foreach(var worker in workers) {
				if(worker is ProcessingBaseExt process)
					process.Stop();
				else if(worker is QueueProcessor queue)
					queue.Stop();
			}
		}
	}
}
