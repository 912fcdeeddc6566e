/*
 * Front end for history queries against the shared ProcessingCore. Requests are stamped with the
 * core's device id and passed down, and the core's data, statistics and tag-update results come
 * back up as this class's own events.
 */
using Core.Processes;
using Core.Processes.Structures;
using System;
using System.Collections.Generic;

namespace Core.ImagingCore
{
    public class RequestManager
    {
        public event EventHandler<IRequestedItem> RequestedDataIsReadyEvent;
        public event EventHandler<RequestedStatistics> RequestedStatisticsIsReadyEvent;
        public event EventHandler<DateTime> TagDbEntryUpdatedEvent;

        List<long> _requestors;
        ProcessingCore _processingCore;

        public RequestManager(ProcessingCore processingCore)
        {
            _requestors = new List<long>();
            _processingCore = processingCore;
            _processingCore.RequestedDataIsReadyEvent += OnRequestedDataIsReady;
            _processingCore.RequestedStatisticsIsReadyEvent += OnRequestedStatisticsIsReadyEvent;
            _processingCore.TagDbEntryUpdatedEvent += OnTagEntryUpdated;
        }

        void OnTagEntryUpdated(object sender, DateTime e)
        {
            if (TagDbEntryUpdatedEvent!=null)
            TagDbEntryUpdatedEvent(this,e);
        }

        /// <summary>
        /// Statistics and data results are re-raised with a null sender, while tag updates use this
        /// manager as the sender.
        /// </summary>
        void OnRequestedStatisticsIsReadyEvent(object sender, RequestedStatistics e)
        {
            if (RequestedStatisticsIsReadyEvent != null)
                RequestedStatisticsIsReadyEvent(null, e);
        }

        void OnRequestedDataIsReady(object sender, IRequestedItem e)
        {
            // List.Remove drops the first matching id and does nothing when the id is absent, so a
            // result with an unknown request id is still forwarded.
            _requestors.Remove(e.requestId);
            if (RequestedDataIsReadyEvent != null)
                RequestedDataIsReadyEvent(null, e);
        }

        public void UpdateTagEndtry(DateTime datTime, string contours, Lib.Tagging.eTaggers tagger)
        {
            _processingCore.UpdateTagEndtry(datTime, contours, tagger);
        }

        public void RequestForHistoryData(IRequest requestItem)
        {
           
            // Overwrites any DeviceId the caller set, so every history request targets this core's
            // device.
            requestItem.DeviceId = _processingCore.DeviceId;
            
            _processingCore.RequestForHistoryData(requestItem);
        }

        public void DropPreviousRequests()
        {
            _processingCore.DropPreviousRequests();

        }
        public void RequestForHistoryStatistics(DateTime startDate, DateTime endDate, Recording.eDataPurpose purpose= Recording.eDataPurpose.Display)
        {
           // A statistics request carries no RequestId, and its result handler does not touch
           // _requestors. The purpose defaults to Display.
           StatisticsRequest req = new StatisticsRequest 
            { 
                DeviceId = _processingCore.DeviceId, CaptureDateTime = startDate, EndDateTime=endDate, RequestId = null, DataPourpose = purpose 
            };
            _processingCore.RequestForHistoryStatistics(req);
        }
    }
}
