/*
 * Reads and writes a per-device, per-day history table with one row per stored frame: time,
 * difference percentage, file location, serialized contours, tags, a tagger code and a scene
 * number. Timestamps are stored as invariant "yyyy-MM-dd HH:mm:ss.fff" text. UpdateTags and
 * SelectOneFromHistoryTable find rows by exact text match, so callers must pass the same DateTime
 * to the millisecond. Every select builds HistoryData through ReadOneRow.
 */
using DataBase.Structures;
using Lib.ImageProcessing;
using Lib.Tagging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;

namespace DataBase.Tables
{
    public class HistoryTable : DataBaseBase.DataBaseProxy
    {
        public HistoryTable(string connectionString)
        {
            SetConnection(connectionString);
        }

        public void CreateHistoryTableIfNotExists()
        {
            // The column order must match the positions 0 to 7 used by ReadOneRow.
            string cmd = @"CREATE TABLE if not exists history (dateTime DateTime, diffPerc DOUBLE, fileName VARCHAR(400), frameIndex INT, contours TEXT, tags TEXT, isUserTagged INT, sceneNr INT)";
            InputCommand(cmd);
        }

        public void UpdateTags(DateTime dateTime, string contours, string tags, eTaggers tagger)
        {
            string dateTimeStr = dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // isUserTagged gets the tagger enum's integer value. Every row with the same
            // millisecond timestamp is updated.
            string query = @"UPDATE history set contours = @contours, tags = @tags, isUserTagged = '" + ((int)tagger).ToString() + "' where dateTime = '"+ dateTimeStr + "';";
            InputCommand(query, CreateParameter("@contours", contours), CreateParameter("@tags", tags));
        }

        public void InsertIntoHistoryTable(DateTime dateTime, double diffPerc, string fileName, long frameIndex, string metaInfo, string tags, bool? isUserTagged, long sceneNr)
        {
            // Maps the nullable flag to an int: null gives -1, true gives 1, false gives 0.
            int ut = isUserTagged == null ? -1 : (bool)isUserTagged ? 1 : 0;

            string dateTimeStr = dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // Numbers go in as quoted text, and the DOUBLE and INT column affinities store them as
            // numbers. diffPerc uses the invariant culture, so 0.25 is written "0.25" rather than
            // "0,25".
            string query = @"INSERT INTO history (dateTime, diffPerc, fileName, frameIndex , contours, tags, isUserTagged, sceneNr) values ('" + dateTimeStr + "', '" + diffPerc.ToString(CultureInfo.InvariantCulture) + "', @fileName,'" + frameIndex.ToString() + "', @contours, @tags,'" + ut.ToString() + "','" + sceneNr.ToString() + "');";
            // The metaInfo argument is stored in the contours column.
            InputCommand(query, CreateParameter("@fileName", fileName), CreateParameter("@contours", metaInfo), CreateParameter("@tags", tags));
        }

        public List<HistoryData> SelectFromHistoryTable(DateTime startDate, DateTime endDate)
        {
            string startDateTimeStr = startDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            string endDateTimeStr = endDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            string command = @"SELECT * FROM history WHERE dateTime BETWEEN '" + startDateTimeStr + "' AND '" + endDateTimeStr + "';";
            return OutPutCommand(command, SelectMore);
        }

        public List<HistoryData> SelectTrainingData(DateTime startDate, DateTime endDate)
        {
            string startDateTimeStr = startDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            string endDateTimeStr = endDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            // Keeps only rows with non-empty tags. Inserts turn null tags into '', so untagged
            // rows are excluded by the != '' test.
            string command = @"SELECT * FROM history WHERE dateTime BETWEEN '" + startDateTimeStr + "' AND '" + endDateTimeStr + "' AND tags IS NOT NULL AND tags != '' ;";
            return OutPutCommand(command, SelectMore);
        }

        public HistoryData SelectOneFromHistoryTable(DateTime startDate)
        {
            string startDateTimeStr = startDate.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            string command = @"SELECT * FROM history WHERE dateTime = '" + startDateTimeStr + "';";
            // Returns null if no row matches; if several rows share the timestamp, only the first
            // one read is returned.
            return OutPutCommand(command, SelectOne);
        }

        List<HistoryData> SelectMore(DbDataReader reader)
        {
            List<HistoryData> ret = new List<HistoryData>();
            while (reader.Read())
            {
                HistoryData data = ReadOneRow(reader);

                ret.Add(data);
            }

            return ret;
        }

        HistoryData SelectOne(DbDataReader reader)
        {
            HistoryData historyData = null;
            if (reader.Read())
            {
                historyData = ReadOneRow(reader);
            }

            return historyData;
        }

        HistoryData ReadOneRow(DbDataReader reader)
        {
            // MainFile's nested initializer sets properties on the DataLocation that the
            // HistoryData constructor created, rather than replacing it.
            HistoryData data = new HistoryData()
            {
                CreationTime = DateTime.Parse(reader.GetString(0), CultureInfo.InvariantCulture),
                DiffPerc = reader.GetDouble(1),
                MainFile = { FileName = reader.GetString(2), Index = reader.GetInt64(3) },
                MetaInfoSerialized = reader.GetString(4),
            };

            string tags = reader.IsDBNull(5) ? null : reader.GetString(5);
            int isUserTagged = reader.GetInt32(6);
            // The scene number is read as a 64-bit value from the last column.
            data.SceneNr = reader.GetInt64(7);
            return data;
        }
    }
}
