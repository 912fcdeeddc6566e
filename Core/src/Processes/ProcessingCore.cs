/*
 * Builds and wires the capture pipeline for one device and exposes its results as events. Frames
 * flow from VideoCaptureProcess into the camera buffer and through AnalyzerProcess to
 * AnalysisReady. From there they may go to DisplayProcess and, while the recording gate is open,
 * to VideoSaveProcess. Saved frames with a detected difference go to DataBaseProcess and finally
 * surface as DifferenceDetectedEvent. A GateScheduler, restarted by detections, controls how long
 * recording continues, and its closing or a date change finishes the current video file. History
 * reads go through HistoryReaderProcess, whose answers are forwarded unchanged.
 */
namespace Core.Processes
{
    using Core.Analysis;
    using Core.Capture;
    using Core.Image;
    using Core.Processes.Structures;
    using Core.Recording;
    using DataBase.Structures;
    using Exceptions;
    using Lib;
    using Lib.Buffers;
    using Lib.Messaging;
    using Lib.Processors;
    using Logger;
    using System;
    using System.Collections.Generic;

    public class ProcessingCore
    {
        public event EventHandler<Capture.CaptureErrorArgs> CameraExceptionThrowed;
        public event EventHandler<DetectionEventArgs> DifferenceDetectedEvent;
        public event EventHandler<IRequestedItem> RequestedDataIsReadyEvent;
        public event EventHandler<RequestedStatistics> RequestedStatisticsIsReadyEvent;

        private DateObserver _dateObserver;
        ItemBuffer _cameraBuffer;
        Lib.Buffers.ItemPoolBuffer _memoryBuffer;
        DataStorage _dataStorage;
        EngineSettings _settings;
        GateScheduler _recScheduler;
        VideoCaptureProcess _cameraProcess;
        AnalyzerProcess _analyzerProcess;
        VideoSaveProcess _videoSaveProcess;
        DataBaseProcess _dataBaseProcess;
        HistoryReaderProcess _historyReaderProcess;
        DisplayProcess _displayProcess;

        public event EventHandler<Capture.CaptureItem> IsReadyToDisplay;
        public event EventHandler<DateTime> TagDbEntryUpdatedEvent;
        public event EventHandler<long> FileCompletedEvent;
        public Connection.RemoteSettings RemoteSettings { get; set; }
        public string DeviceId { get { return _settings.DeviceId.Value; } }
        public double CurrentDiffPerc { get; private set; }

        public ProcessingCore(EngineSettings settings)
        {
            _settings = settings;
            _settings.IsHistoryActive.ValueChangedEvent += OnHistoryActiveEvent;

            try
            {
                // Its ClosedEvent finishes the current video file, and its CloseCounter serves as
                // the scene number of recorded frames and as the file id on a date change.
                _recScheduler = new GateScheduler(2, false);
                _recScheduler.ClosedEvent += OnTimerClosedEvent;
                _dateObserver = new DateObserver();
                _dateObserver.DateChangedEvent += OnDateChangedEvent;

                // DataStorage receives the memory buffer, and history reads of frames not yet in a
                // closed file use GetFromMemoryBuffer; OnFileCompletedEvent trims the buffer.
                _memoryBuffer = new Lib.Buffers.ItemPoolBuffer(3, "MemomryBuffer", true);
                _dataStorage = new DataStorage(settings, _memoryBuffer);
                // The capture process fills this buffer, and the analyzer is woken by its
                // ItemAddedEvent.
                _cameraBuffer = new ItemBuffer(5, "CameraBuffer", true);

                _displayProcess = new DisplayProcess(3);
                _displayProcess.ReadyToDisplay += OnReadyToDisplay;
                _cameraProcess = new VideoCaptureProcess(_cameraBuffer, settings);
                _analyzerProcess = new AnalyzerProcess(_cameraBuffer, settings);
                _analyzerProcess.ImageAnalisysReady += AnalysisReady;
                _videoSaveProcess = new VideoSaveProcess(settings, 5);
                _videoSaveProcess.CaptureItemSavedEvent += CaptureItemSaved;
                _videoSaveProcess.FileCompletedEvent += OnFileCompletedEvent;
                _dataBaseProcess = new DataBaseProcess(_dataStorage, 5);
                _dataBaseProcess.CaptureItemSavedToDbEvent += OnSavedToDbEvent;
                _dataBaseProcess.DbEntryUpdatedEvent += OnDbEntryUpdatedEvent;
                // The history reader gets the video save process so it can ask whether a frame is
                // still in the open file.
                _historyReaderProcess = new HistoryReaderProcess(_dataStorage, _videoSaveProcess, 100);
                _historyReaderProcess.DataIsReadyEvent += OnRequestedDataIsReady;
                _historyReaderProcess.StatisticsIsReadyEvent += OnRequestedStatisticsIsReady;
            }
            catch (Exception e)
            {
                Console.Write(e);
                throw;
            }
        }
        ~ProcessingCore()
        {
            _analyzerProcess?.ImageAnalisysReady -= AnalysisReady;
            _videoSaveProcess?.CaptureItemSavedEvent -= CaptureItemSaved;
            _videoSaveProcess?.FileCompletedEvent -= OnFileCompletedEvent;
            _historyReaderProcess?.DataIsReadyEvent -= OnRequestedDataIsReady;
            _historyReaderProcess?.StatisticsIsReadyEvent -= OnRequestedStatisticsIsReady;
            _dataBaseProcess?.CaptureItemSavedToDbEvent -= OnSavedToDbEvent;
            _displayProcess?.ReadyToDisplay -= OnReadyToDisplay;
        }

        public List<HistoryData> GetMetadatas(DateTime day)
        {
            // The range runs from day to the same time on the next day; for today it ends at the
            // last closed file, so frames still in the open file are left out. Only the date parts
            // are compared, while the range keeps day's time of day.
            DateTime endDate = day.AddDays(1);

            if (day.Date == DateTime.Now.Date)
            {
                endDate = _videoSaveProcess.LastClosedFileDate;
            }

            TimeSpan diff = endDate - day;

            return _dataStorage.GetHistoryStatistics(day, endDate);
        }

        public DateTime GetLastClosed()
        {
            return _videoSaveProcess.LastClosedFileDate;
        }

        public void SetRemoteSettings(Connection.RemoteSettings remoteSettings)
        {
            RemoteSettings = remoteSettings;
            _cameraProcess.SetRemoteSettings(remoteSettings);
            _videoSaveProcess.SetRemoteSettings(remoteSettings);
        }

        private void OnHistoryActiveEvent(object sender, Lib.SettingsTools.SettingsChangedArgs<bool> e)
        {
            // Only switching history off does anything here; the memory buffer's contents are then
            // dropped.
            if (e.NewValue == false)
            {
                _memoryBuffer.DisposeAll();
            }
        }

        private void OnTimerClosedEvent(object sender, CloseEventArgs e)
        {
            // e.OldValue is passed as the id of the file to finish.
            _videoSaveProcess.FinishFile(e.OldValue);
        }

        private void OnDateChangedEvent(object sender, EventArgs e)
        {
            // The current close count becomes the finished file's id, and the counter restarts for
            // the new day.
            var fileNr = _recScheduler.CloseCounter;
            _recScheduler.ResetCounter();
            _videoSaveProcess.FinishFile(fileNr);
        }

        private void OnDbEntryUpdatedEvent(object sender, DateTime e)
        {
            if (TagDbEntryUpdatedEvent != null)
            {
                TagDbEntryUpdatedEvent(this, e);
            }
        }

        private void OnReadyToDisplay(object sender, CaptureItem e)
        {
            if (IsReadyToDisplay != null)
            {
                IsReadyToDisplay(sender, e);
            }
        }

        private void OnImageConversionIsReady(object sender, Core.Processes.Structures.IRequestedItem e)
        {
            RequestedDataIsReadyEvent(this, e);
        }

        public void DropPreviousRequests()
        {
            _historyReaderProcess.RemoveDataRequests();
        }

        internal void UpdateTagEndtry(DateTime datTime, string contours, Lib.Tagging.eTaggers tagger)
        {
            // Tag updates are queued on the same DataBaseProcess as capture rows.
            var tagpdateItem = new UpdateTagDbItem { CaptureDateTime = datTime, Contours = contours, Tagger = tagger };

            _dataBaseProcess.AddItem(tagpdateItem, false);
        }

        private void OnSavedToDbEvent(object sender, CaptureItem e)
        {
            // A history entry is built only when someone listens, history is active and the
            // analysis found a difference; the metadata is stored both as an object and as a
            // string.
            if (DifferenceDetectedEvent != null && _settings.IsHistoryActive.Value && e.Result.IsDifferenceDetected)
            {
                var histItem = new HistoryData
                {
                    CreationTime = e.CaptureDateTime,
                    FolderPath = e.SaveResult.FolderPath,
                    DiffPerc = e.Result.DifferenceInPerc,
                    MainFile = e.SaveResult.DataLocationMain,
                    MetaInfo = e.Result.MetaInfo,
                    MetaInfoSerialized = Lib.StringConverters.MetaInfoConverter.Metainfo2String(e.Result.MetaInfo),
                    SceneNr = e.SceneNr
                };

                DetectionEventArgs args = new DetectionEventArgs
                {
                    DetectedHistoryData = histItem
                };

                DifferenceDetectedEvent(this, args);
            }
            else
            {
                // In every other case the capture item is disposed here.
                e.Dispose();
            }
        }

        private void OnRequestedStatisticsIsReady(object sender, RequestedStatistics e)
        {
            RequestedStatisticsIsReadyEvent(null, e);
        }

        private void OnRequestedDataIsReady(object sender, IRequestedItem e)
        {
            RequestedDataIsReadyEvent(this, e);
        }

        private void OnFileCompletedEvent(object sender, FileCompletedEventArgs e)
        {
            // Memory-buffer frames older than the reported close time are dropped before listeners
            // are told.
            _memoryBuffer.DisposeEarlierThan(e.ClosedFileDate);

            if (FileCompletedEvent != null)
            {
                FileCompletedEvent(this, e.FileID);
            }

            CoreInterface.CoreStatic.SignalFileCompleted();
        }

        private void CaptureItemSaved(object sender, CaptureItem captureItem)
        {
            // Only items with a detected difference reach the database, and only while saving is
            // enabled; every other saved frame is disposed once written.
            if (_settings.IsSaveActive.Value)
            {
                if (captureItem.Result != null && captureItem.Result.IsDifferenceDetected)
                {
                    _dataBaseProcess.AddItem(captureItem, false);
                }
                else
                {
                    captureItem.Dispose();
                }
            }
            else
            {
                captureItem.Dispose();
            }
        }

        private void AnalysisReady(object sender, CaptureItem captureItem)
        {
            if (captureItem.Result != null)
            {
                // When Result is null the previously recorded percentage is kept.
                this.CurrentDiffPerc = captureItem.Result.DifferenceInPerc;
            }
            
            bool captItemUsed = false;

            if (_settings.IsShowActive.Value)
            {
                // The same item is queued for display and may also go to the video save process.
                captureItem.ImageToDisplay = captureItem.Image.ConvertToBitmapImage();
                _displayProcess.AddItem(captureItem, false);
            }

            if (captureItem.Result != null && captureItem.Result.IsDifferenceDetected && _settings.IsSaveActive.Value)
            {
                // A detection restarts the recording gate, but only while saving is enabled.
                _recScheduler.Restart();
            }

            // While the gate is open, every frame is recorded, not only detections, and each is
            // tagged with the current close count as its scene number.
            if (_recScheduler.IsOpen)
            {
                captureItem.SceneNr = _recScheduler.CloseCounter;
                captItemUsed = _videoSaveProcess.AddItem(captureItem, false);
            }

            // captItemUsed tracks only the video save hand-off; the item is disposed when the gate
            // is closed or when AddItem returns false.
            if (!captItemUsed)
            {
                captureItem.Dispose();
            }
        }

        private void CameraError(object sender, CaptureErrorArgs e)
        {
            CameraExceptionThrowed(this, e);
        }

        private bool Initialize(string rtsp)
        {
            // A network camera opens the given string; any other camera type opens the fixed
            // string "0" and returns false, which Start ignores.
            if (_settings.CameraType.Value == Connection.eCameraType.Network)
            {
                _cameraProcess.CameraString = rtsp;
                return true;
            }
            else
            {
                _cameraProcess.CameraString = "0";
                return false;
            }
        }

        public bool Start(String cameraString)
        {
            Initialize(cameraString);

            return _cameraProcess.Start();
        }

        public void Release()
        {
            // Stops capture, closes the video file through VideoSaveProcess.Release, and then
            // disposes both buffers.
            _cameraProcess.Stop();
            _videoSaveProcess.Release();
            FreeBuffers();
        }

        private void FreeBuffers()
        {
            _cameraBuffer.DisposeAll();
            _memoryBuffer.DisposeAll();
        }

        public void StopCapture()
        {
            // Only the camera stops; the other processes and buffers are left running, and the
            // reported percentage is reset to 0.
            CurrentDiffPerc = 0;

            _cameraProcess.Stop();
        }

        internal void RequestForHistoryData(IRequest requestItem)
        {
            // Data and statistics requests share the history reader's queue.
            _historyReaderProcess.AddItem(requestItem, false);
        }

        internal void RequestForHistoryStatistics(StatisticsRequest requestItem)
        {
            _historyReaderProcess.AddItem(requestItem, false);
        }
    }
}
