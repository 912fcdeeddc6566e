/*
 * Answers history requests on its own queue by reading from DataStorage and raising the result as
 * an event. A StatisticsRequest yields per-day history statistics through StatisticsIsReadyEvent,
 * and a DataRequest yields one image through DataIsReadyEvent. For an image, VideoSaveProcess
 * decides the source: frames newer than the last closed video file come from the in-memory buffer,
 * and older ones come from the file on disk. Exceptions are caught and logged inside ProcessItem,
 * so they never leave it.
 */
namespace Core.Processes
{
    using Core.Processes.Structures;
    using Core.Storage.Structures;
    using DataBase.Structures;
    using Lib.Buffers;
    using Lib.Processes;
    using Logger;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Component For Reading Images
    /// </summary>
    /// <seealso cref="Lib.Processes.ProcessingBaseExt" />
    internal class HistoryReaderProcess : Lib.Processes.ProcessingBaseExt
    {
        Core.Recording.DataStorage _dataStorage;
        VideoSaveProcess _videoSaveProcess;
        protected EventWaitHandle _wait;

        public event EventHandler<IRequestedItem> DataIsReadyEvent;
        public event EventHandler<RequestedStatistics> StatisticsIsReadyEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryReaderProcess"/> class.
        /// </summary>
        public HistoryReaderProcess(Core.Recording.DataStorage dataStorage, VideoSaveProcess videoSaveProcess, int bufferSize)
            : base(bufferSize, true)
        {
            _videoSaveProcess = videoSaveProcess;
            _dataStorage = dataStorage;
            _name = "HYSTORYREADERPROCESS";
        }

        public void RemoveDataRequests()
        {
            // Disposes the requests still waiting in the input queue.
            this._inputBuffer.DisposeAll();
        }
        
        protected override void ProcessItem(Item item)
        {
            try
            {
                if (item is StatisticsRequest)
                {
                    StatisticsRequest statRequest = item as StatisticsRequest;
                    
                    // Uses StatisticsRequest's own settable CaptureDateTime, not the base one, as
                    // the start of the range.
                    List<HistoryData> statistic = _dataStorage.GetHistoryStatisticsOfDays(statRequest.CaptureDateTime, statRequest.EndDateTime);

                    // Every returned row is stamped with the requesting device's id before the
                    // result is raised.
                    statistic.ForEach(n => n.DeviceId = statRequest.DeviceId);

                    var requested = new RequestedStatistics
                    {
                        Statistics = statistic,
                        Request = statRequest,
                        DataPurpose = statRequest.DataPourpose,
                        DeviceId = statRequest.DeviceId
                    };

                    StatisticsIsReadyEvent(null, requested);
                }

                else if (item is DataRequest)
                {
                    DataRequest itemRequest = item as DataRequest;
                    HistoryData histData = itemRequest.HistoryInfo;
                    // The request's HistoryInfo is changed in place: its DeviceId is overwritten
                    // with the request's.
                    histData.DeviceId = itemRequest.DeviceId;
                    StoredImageDatas datas = null;
                    String info = String.Empty;
                    bool isProcessing = false;

                    // A frame newer than the last closed file is still being written, so it is
                    // read from the memory buffer and flagged IsProcessing. For example, if the
                    // last file closed at 10:00:05, a request for 10:00:07 takes this branch.
                    if (_videoSaveProcess.IsUnderProcessing(histData.CreationTime))
                    {
                        datas = _dataStorage.GetFromMemoryBuffer(histData, itemRequest.DataPourpose);
                        info = "Writing data ...";
                        isProcessing = true;
                    }
                    else
                    {
                        datas = _dataStorage.GetFromFile(histData, itemRequest.DataPourpose);

                        // A null result, a missing image, or an image that reports it does not
                        // exist is marked as corrupted, but an answer is still raised.
                        if (datas == null || datas.MainFile.UnmanagedImage == null || !datas.MainFile.UnmanagedImage.IsImageExists())
                        {
                            info = "Data corrupted!";
                        }
                    }

                    // When datas is null both image fields stay null, and the event is raised
                    // regardless.
                    var requestedData = new RequestedData
                    {
                        Request = itemRequest,
                        BitmapImage = datas != null ? datas.MainFile.ImageToDisplay : null,
                        Image = datas != null ? datas.MainFile.UnmanagedImage : null,
                        Info = info,
                        IsProcessing = isProcessing,
                        DataPurpose = itemRequest.DataPourpose,
                        DeviceId = itemRequest.DeviceId,
                        CategoryIndex = itemRequest.CategoryIndex
                    };
                    DataIsReadyEvent(this, requestedData);
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }

        protected override void OnException(Exception e)
        {
            Logging.Log(e);
        }
    }
}
