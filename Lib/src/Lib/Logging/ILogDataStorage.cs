/*
 * Storage contract for log entries: append one entry, query with a filter.
 */
using System.Collections.Generic;

namespace Lib.Logging {
	public interface ILogDataStorage {
		void AddEntry(LogEntry inputEntry);
		List<LogEntry> GetData(LogFilterCriteria filter);
	}
}
