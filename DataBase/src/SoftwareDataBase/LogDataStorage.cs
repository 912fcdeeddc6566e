/*
 * Implements ILogDataStorage over a LogInfoTable. Entries are inserted one per call, and reads
 * filter only by the criteria's StartDate and EndDate, with both ends inclusive.
 */
using DataBase.SoftwareDataBase.Tables;
using Lib.Logging;
using System.Collections.Generic;

namespace DataBase.SoftwareDataBase
{
    public class LogDataStorage : ILogDataStorage
    {
        LogInfoTable _logTable;

        public LogDataStorage(LogInfoTable logTable)
        {
            _logTable = logTable;
        }

        public void AddEntry(LogEntry inputEntry)
        {
            _logTable.Insert(inputEntry);
        }

        public List<LogEntry> GetData(LogFilterCriteria filter)
        {
            return _logTable.SelectDate(filter.StartDate, filter.EndDate);
        }
    }
}
