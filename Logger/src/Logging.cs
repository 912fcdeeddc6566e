/*
 * Static Log methods build log entries and queue them as LogEventItems in a shared item buffer,
 * and a LogProcessor built on that same buffer handles the items passed to ProcessItem.
 * Information and exception items are saved to the data storage, appended as one line to a text
 * file, and raised through NewLogEvent. Date-selection items instead query the storage, and the
 * result is raised through LogRequestResultEvent. Init must run before either Log overload, since
 * both use the buffer and folder it sets.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.CompilerServices;
using Lib.Buffers;
using Lib.Logging;
using Lib.Processes;

namespace Logger
{
    public class Logging
    {
        private static LogProcessor _logProcessor;
        private static ItemBuffer _logItemBuffer;
        private static ILogDataStorage _logDataStorage;
        private static object _lockObj = new object();
        private static string _logFolder;
        private static string _fileName = "log.txt";

        public static LogProcessor LogProcessor => _logProcessor;

        public static ItemBuffer LogItemBuffer => _logItemBuffer;

        public static void Init(ILogDataStorage logDataStorage, string logFolder)
        {
            _logFolder = logFolder;
            _logDataStorage = logDataStorage;
            // The buffer's maxLimit is 200; the processor is handed this same buffer, which ties
            // it to the items both Log overloads add.
            _logItemBuffer = new ItemBuffer(maxLimit: 200, "LogitemBuffer",true);
            _logProcessor = new LogProcessor(_logItemBuffer, logDataStorage);
        }

        /// <summary>
        /// Msg is additionalMsg followed directly by exception.Message with no separator, so "Read
        /// failed: " and "Timeout" give "Read failed: Timeout"; a null additionalMsg adds nothing.
        /// The level is always Error.
        /// </summary>
        public static void Log(Exception exception, string deviceId = null, string additionalMsg=null)
        {
            // DateTime.Now stamps local time at the call, not when the processor handles the item.
            var entry = new LogEntry
            {
                Msg = (additionalMsg !=null?additionalMsg:string.Empty) + exception.Message,
                LogLevel = eLogLevels.Error.ToString("F"),
                Trace = exception.StackTrace,
                Source = exception.Source,
                DeviceId = deviceId,
                DateTime = DateTime.Now,
            };

            var logEventItem = new LogEventItem
            {
                EventType = eLogEventType.Exception, 
                InputEntry = entry,
                FullPath = Path.Combine(_logFolder, _fileName),
            };

            _logItemBuffer.AddToEnd(logEventItem);
        }

        /// <summary>
        /// The event type is always Information whatever logLevel is, so a Warning or Error message
        /// still follows the Information path.
        /// </summary>
        public static void Log(string msg, eLogLevels logLevel = eLogLevels.Info, string deviceId=null, string tag=null)
        {
            var entry = new LogEntry 
            { 
                Msg = msg, 
                LogLevel = logLevel.ToString("F"),
                DeviceId = deviceId,
                DateTime = DateTime.Now,
            };

            var logEventItem = new LogEventItem { 
                EventType = eLogEventType.Information, 
                InputEntry = entry,
                FullPath = Path.Combine(_logFolder, _fileName),
            };

            _logItemBuffer.AddToEnd(logEventItem);

        }

    }

    public class LogProcessor : ProcessingBaseExt
    {
        public event EventHandler<List<LogEntry>> LogRequestResultEvent;
        public event EventHandler<LogEntry> NewLogEvent;
        private ILogDataStorage _logDataStorage;

        public LogProcessor(
            ItemBuffer inputBuffer, 
            ILogDataStorage logDataStorage) : base(inputBuffer, true)
        {
            _logDataStorage = logDataStorage;
            _name = "LogProcessor".ToUpper();
        }

        /// <summary>
        /// Items that are not LogEventItems are ignored. Storage runs first, so if StoreDb throws,
        /// neither the file write nor NewLogEvent happens for that item.
        /// </summary>
        protected override void ProcessItem(Item item)
        {
            if(item is LogEventItem logEventItem)
            {
                StoreDb(logEventItem);

                // Date-selection items are queries and carry no entry to write.
                if (logEventItem.EventType != eLogEventType.DateSelection)
                {
                    StoreFile(logEventItem);
                }

                if (NewLogEvent != null) 
                { 
                    if (logEventItem.EventType == eLogEventType.Information || 
                        logEventItem.EventType == eLogEventType.Exception)
                    {
                        NewLogEvent(this, logEventItem.InputEntry);
                    }
                };
            }
             
        }

        /// <summary>
        /// File.AppendText creates the file if it is absent and throws if the folder does not
        /// exist; the file is opened and closed for every entry.
        /// </summary>
        private static void StoreFile(LogEventItem logEvent)
        {
            using (StreamWriter sw = File.AppendText(logEvent.FullPath))
            {
                sw.WriteLine(logEvent.InputEntry.GetLine());
            }
        }

        /// <summary>
        /// Information and Exception take the same path. Any other value reaching the end throws.
        /// </summary>
        private void StoreDb(LogEventItem logEvent)
        {
            if (logEvent.EventType == eLogEventType.Information)
            {
                _logDataStorage.AddEntry(logEvent.InputEntry);
                return;
            }  
            if (logEvent.EventType == eLogEventType.Exception)
            {
                _logDataStorage.AddEntry(logEvent.InputEntry);
                return;
            }

            if (logEvent.EventType == eLogEventType.DateSelection)
            {
                // Filter is read only here. When LogRequestResultEvent has no subscriber, the
                // search result is dropped.
                var searchResult = _logDataStorage.GetData(logEvent.Filter);
                if (LogRequestResultEvent != null)
                {
                    LogRequestResultEvent(this, searchResult);
                }
                return;
            }

            throw new NotImplementedException("Logging request failed");

        }
    }

    public class LogEventItem : Item, IDisposable
    {
        public eLogEventType EventType { get; set; }
        public LogEntry InputEntry { get; set; }
        public LogFilterCriteria Filter { get; set; }

        public DateTime CaptureDateTime { get; }
        public string FullPath { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The event type picks the path an item takes in ProcessItem and StoreDb.
    /// </summary>
    public enum eLogEventType
    {
        Information = 0,
        Exception = 1,
        DateSelection = 2
    }
    public enum eLogDestination
    {
        File = 0,
        DataBase = 1,
        FileAndDb = 2
    }
    public enum eLogLevels
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
