/*
 * Wraps a delegate with its argument as a RunItem; Run calls the delegate and discards its bool
 * result.
 */
using System;

namespace Lib.Processors {
	public class JobItem<T> : RunItem {
		private readonly Func<T, bool> _job;
		private readonly T _parameter;

		public JobItem(Func<T, bool> job, T parameter) {
			_job = job;
			_parameter = parameter;
		}

		public void Run() {
			_job(_parameter);
		}
	}
}
