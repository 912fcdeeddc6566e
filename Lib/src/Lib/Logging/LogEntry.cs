/*
 * Log record whose GetLine builds one pipe-separated text line; LogFilterCriteria holds a start
 * and end date.
 */
using System;
using System.Globalization;

namespace Lib.Logging {
	public class LogEntry {
		public string Msg { get; set; }
		public string LogLevel { get; set; }
		public string Trace { get; set; }
		public string Source { get; set; }
		public string DeviceId { get; set; }
		public string Tag { get; set; }
		public DateTime DateTime { get; set; }

		/// <summary>The line written to the log file.</summary>
		public string GetLine() {
			// The invariant culture keeps the timestamp layout the same on every machine; a null
			// field adds nothing between its separators.
			string line = DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " | " + LogLevel + " | " + DeviceId + " | " + Msg;
			// Source and Trace are appended together when either is set; for example, Source "Cam"
			// with Trace null ends the line with " | Cam | ".
			if(Source != null || Trace != null)
				line += " | " + Source + " | " + Trace;
			return line;
		}
	}

	public class LogFilterCriteria {
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}
}
