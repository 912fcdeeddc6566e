/*
 * Stores log entries in the LogInfo table and reads them back filtered by date range, device id,
 * level or tag. Dates are written as invariant, fixed-width "yyyy-MM-dd HH:mm:ss.fff" text, so
 * text comparison in BETWEEN follows time order and SelectMore can parse the value back. Every
 * select turns rows into LogEntry objects through SelectMore, by column position.
 */
using Lib.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace DataBase.SoftwareDataBase.Tables
{
    public class LogInfoTable : DataBaseBase.DataBaseProxy
    {
        public LogInfoTable(string connectionString)
        {
            SetConnection(connectionString);
        }

        public void CreateLogTableIfNotExists()
        {
            // The column order must match SelectMore, which reads positions 0 to 6 from SELECT *.
            string command = "CREATE TABLE if not exists LogInfo (deviceId VARCHAR(100), dateTime DateTime, logLevel VARCHAR(100), message TEXT, source TEXT, trace TEXT, tag TEXT)";
            InputCommand(command);
        }

        public void DropTable()
        {
            string command = "DROP TABLE LogInfo";
            InputCommand(command);
        }
  

        public void Insert(LogEntry entry)
        {
            // Fixed width and zero-padded: for example, 2:05 PM plus 7 ms becomes "14:05:00.007"
            // after the date part. This keeps string order equal to time order.
            string dateTimeStr = entry.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // The date is placed inline as a quoted literal; the other fields are parameters, so
            // null fields are stored as ''.
            string command = @"INSERT INTO LogInfo (deviceId, dateTime, logLevel, message, source, trace, tag ) values (@deviceId, '" + dateTimeStr + "', @logLevel, @message, @source, @trace, @tag);";
            InputCommand(command,
                CreateParameter("@deviceId", entry.DeviceId),
                CreateParameter("@logLevel", entry.LogLevel),
                CreateParameter("@message", entry.Msg),
                CreateParameter("@source", entry.Source),
                CreateParameter("@trace", entry.Trace),
                CreateParameter("@tag", entry.Tag));
        }

        public List<LogEntry> SelectDate(DateTime startDate, DateTime endDate)
        {
            string startDateTimeStr = startDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            string endDateTimeStr = endDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            // BETWEEN includes both ends. Milliseconds are part of the text, so an end of
            // ":04.000" excludes a row at ":04.001".
            string command = @"SELECT * FROM LogInfo WHERE dateTime BETWEEN '" + startDateTimeStr + "' AND '" + endDateTimeStr + "';";
            return OutPutCommand(command, SelectMore);
        }

        public List<LogEntry> SelectId(string id)
        {
            string command = @"SELECT * FROM LogInfo WHERE deviceId = @deviceId;";
            return OutPutCommand(command, SelectMore, CreateParameter("@deviceId", id));
        }

        public List<LogEntry> SelectLevel(string logLevel)
        {
            string command = @"SELECT * FROM LogInfo WHERE logLevel = @logLevel;";
            return OutPutCommand(command, SelectMore, CreateParameter("@logLevel", logLevel));
        }

        public List<LogEntry> SelectTag(string tag)
        {
            string command = @"SELECT * FROM LogInfo WHERE tag = @tag;";
            return OutPutCommand(command, SelectMore, CreateParameter("@tag", tag));
        }

        public void DeleteIds(string deviceId)
        {
            string command = @"DELETE FROM LogInfo WHERE deviceId = @deviceId;";
            InputCommand(command, CreateParameter("@deviceId", deviceId));
        }

        public void DeleteDates(DateTime startDate, DateTime endDate)
        {
            string startDateTimeStr = startDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            string endDateTimeStr = endDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            // Uses the same inclusive text range as SelectDate.
            string command = @"DELETE FROM LogInfo WHERE dateTime BETWEEN '" + startDateTimeStr + "' AND '" + endDateTimeStr + "';";
            InputCommand(command);
        }

        List<LogEntry> SelectMore(DbDataReader reader)
        {
            List<LogEntry> ret = new List<LogEntry>();
            while (reader.Read())
            {
                // GetString is used on each text column. Rows written by Insert never contain NULL
                // there, because CreateParameter turns null into ''. The parsed DateTime has
                // Unspecified kind, whatever kind was written.
                LogEntry data = new LogEntry()
                {
                    DeviceId = reader.GetString(0),
                    DateTime = DateTime.Parse(reader.GetString(1), CultureInfo.InvariantCulture),
                    LogLevel = reader.GetString(2),
                    Msg = reader.GetString(3),
                    Source = reader.GetString(4),
                    Trace = reader.GetString(5),
                    Tag = reader.GetString(6)
                };

                ret.Add(data);
            }

            return ret;
        }
    }
}
