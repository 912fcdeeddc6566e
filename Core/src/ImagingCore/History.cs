/*
 * Wraps a processing core for history lookups. It re-raises the core's file-completed notification
 * as its own event, with this object as sender. It builds a request manager on the same core and
 * passes the day-metadata and last-closed queries straight through to the core.
 */
using System;
using System.Collections.Generic;
using DataBase.Structures;
using DataBase;
using Logger;
using Core.Processes;
using Core.Recording;
using Core.Image;

namespace Core.ImagingCore
{
    public class History
    {
        Core.Processes.ProcessingCore _processingCore;

        public RequestManager RequestManager { get; set; }
        public event EventHandler<Int64> FileCompletedEvent;

        public History(Core.Processes.ProcessingCore processingCore)
        {
            this._processingCore = processingCore;
            _processingCore.FileCompletedEvent += OnFileCompletedEvent;
            this.RequestManager = new RequestManager(_processingCore);
        }

        private void OnFileCompletedEvent(object sender, long e)
        {
            // The null check lets the core's notification arrive when nobody has subscribed here
            // without throwing.
            if (FileCompletedEvent != null)
                FileCompletedEvent(this, e);
        }

        public List<HistoryData> GetMetaDatas(DateTime day)
        {
            return _processingCore.GetMetadatas(day);
        }

        public DateTime GetLastClosed()
        {
            return _processingCore.GetLastClosed();
        }
    }
}
