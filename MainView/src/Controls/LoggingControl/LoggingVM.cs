/*
 * Keeps an observable list of log entries for one device id. UpdateId clears the list and queues a
 * date-range request to the shared log processor, and that processor's result event fills the
 * list. The new-log event appends entries as they arrive. Both events can fire on another thread,
 * so additions go through the dispatcher. Each entry is passed through IsInCriteria before it is
 * added.
 */
using Logger;
using Lib.Logging;
using Lib.SystemComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MainView.Helper;

namespace MainView.Controls.LoggingControl
{
    public class LoggingVM : InotifyBase
    {
        public LoggingVM()
        {
            this.LogEntries = new ObservableCollection<LogEntry>();

            // Handlers are attached once here. The request queued by LoadLogs comes back through
            // LogRequestResultEvent rather than as a return value.
            Logging.LogProcessor.LogRequestResultEvent += OnLogRequestResultEvent;
            Logging.LogProcessor.NewLogEvent += OnNewLogEvent;
        }

        public ObservableCollection<LogEntry> LogEntries { get; set; }


        void LoadLogs()
        {

            // Requests today's entries, from midnight of the current day (DateTime.Today) up to
            // the moment of the call.
            LogFilterCriteria filter = new LogFilterCriteria { StartDate = DateTime.Today, EndDate = DateTime.Now };
            LogEventItem itm = new LogEventItem { EventType = eLogEventType.DateSelection, Filter = filter };

            // The request is queued rather than read directly, so the entries arrive later through
            // OnLogRequestResultEvent.
            Logging.LogProcessor.AddItem(itm, false);

        }

        string _id;
        public void UpdateId(string id)
        {
            // The id is stored before the reload so that IsInCriteria compares against the new
            // device when the results arrive.
            _id = id;
            LogEntries.Clear();
            LoadLogs();
        }

        private void OnNewLogEvent(object sender, LogEntry e)
        {
            if (IsInCriteria(e))
            {


                DispatcherService.Invoke(() =>
                {
                    LogEntries.Add(e);
                });
            }
        }

        private void OnLogRequestResultEvent(object sender, List<LogEntry> e)
        {
            // Uses one dispatcher call for the whole batch rather than one per entry.
            DispatcherService.Invoke(() =>
            {
                foreach (LogEntry item in e)
                {
                    if (IsInCriteria(item))
                    {
                        LogEntries.Add(item);
                    }
                }
            });

        }



        /// <summary>
        /// if data is true then the logEntry will be added to the logList else the logEntry will be ignored
        /// </summary>
        bool IsInCriteria(LogEntry logEntry)
        {
            if (logEntry.DeviceId == _id)
            {
                return true;
            }

            if (logEntry.DeviceId == null)
            {
                return true;
            }

            if (logEntry.DeviceId == "")
            {

                return true;
            }

            return true;
        }
    }
}
