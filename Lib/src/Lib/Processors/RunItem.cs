/*
 * Contract for a unit of work that is started through Run.
 */
using System.Collections.Concurrent;
using DbTools;
using Lib.Buffers;

namespace Lib.Processors {
	public interface RunItem {
		void Run();
	}
}
