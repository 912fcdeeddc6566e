/*
 * Runs AI tagging of recorded contours in the background. Jobs go onto the shared TaggerStatic
 * processor, load the deep network when needed, then scan day by day from today backwards,
 * predicting tags for contours that no user tagged and that are older than the rescan date. The
 * results are written back to each engine's history database. Settings changes and completed files
 * restart the scan, while disabling queues an unload. The volatile _isRunning flag is the only
 * stop signal: clearing it ends the day loop and the row and contour loops at their next check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Core.Analyzer.DeepNet;
using Core.Capture;
using Core.CoreInterface;
using Core.Recording;
using DataBase.Structures;
using Lib.Ip;
using Lib.SettingsTools;
using Lib.StringConverters;
using Lib.Tagging;
using MainView;

namespace Core.Tagging
{
    public class DataTagger
    {
        private Lib.Processors.QueueProcessor _processor;
        private VideoCapture _videoCapture;
        private Core.Analyzer.DeepNet.DeepNetwork _deepNet;
        private Core.Settings.SoftwareSettings _settings;
        private Stopwatch _sw;
        /// <summary>
        /// Event handlers write this flag and queued jobs read it, so volatile keeps each read
        /// current.
        /// </summary>
        private volatile bool _isRunning;

        #region Events

        public event System.EventHandler<TaggingStatusEventArgs> StatusChanged;
        #endregion

        public DataTagger()
        {
            _deepNet = new DeepNetwork();
            _processor = TaggerStatic.Processor;
            _videoCapture = new VideoCapture();
            CoreStatic.FileCompletedEvent += OnFileCompleted;
            _settings = CoreStatic.SoftwareSettings;
            _settings.IsTaggingEnabled.PropertyChanged += OnEnabledChanged;
            _settings.IsScanPastData.PropertyChanged += OnScanPastDataChanged;
            _settings.TaggingCpuThreads.PropertyChanged += OnCPUThreadsChanged;
            _settings.RescanBeforDate.ValueChangedEvent += OnResetDate;
            _sw = new Stopwatch();
            _isRunning = false;
        }



        private void OnResetDate(object sender, SettingsChangedArgs<DateTime> e)
        {
            Restart();
        }

        private void OnCPUThreadsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Restart();
        }

        private void OnScanPastDataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Restart();
        }

        private void OnFileCompleted(object sender, EventArgs e)
        {
            Restart();
        }

        public List<string> GetTagIds()
        {
            return _deepNet.GetCategories();
        }

        private void OnEnabledChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_settings.IsTaggingEnabled.Value)
            {
                Start();
            }
            else
            {
               Stop(true);
            }
        }

        public void Start()
        {
            // The check and the set run together on the dispatcher, so repeated Start calls while
            // a scan is already flagged queue no second job.
            MainView.Helper.DispatcherService.Invoke(() =>
            {
                if (_isRunning == false && _settings.IsTaggingEnabled.Value)
                {
                     TagDataAsync();
                    _isRunning = true;
                }
            });
        }

        public bool Stop(bool param = true)
        {
            // Clearing the flag first lets a running scan stop at its next check before the unload
            // job runs.
            _isRunning = false;
            _processor.AddJob(new Lib.Processors.JobItem<bool>(UnloadNetwork, true),true);
            return true;
        }

        public void Restart()
        {
            if (_settings.IsTaggingEnabled.Value == true)
            {
                // Clearing the flag makes the current scan's loops exit. The newly queued TagData
                // sets it back to true when it starts.
                _isRunning = false;
                _processor.AddJob(new Lib.Processors.JobItem<bool>(TagData, true), true);
            }
        }

        private bool UnloadNetwork(bool p = true)
        {
            StatusChanged(this, new TaggingStatusEventArgs()
            {
                IsActive = false,
                StatusInfo = "Unloading neural network ...",
            });

            _deepNet.UnLoadNetwork();

            StatusChanged(this, new TaggingStatusEventArgs()
            {
                IsActive = false,
                StatusInfo = "Neural network unloaded",
            });

            Logger.Logging.Log("Neural network unloaded", Logger.eLogLevels.Info);
            return true;
        }

        private void TagDataAsync()
        {
            _processor.AddJob(new Lib.Processors.JobItem<bool>(TagData,true), true);
        }

        private bool TagData(bool param)
        {
            // The job sets the flag itself, so scans queued through Restart also run their loops.
            _isRunning = true;
            LoadNetworkIfneed();
            StatusChanged(this, new TaggingStatusEventArgs()
            {
                IsActive = true,
                StatusInfo = "Scanning",            
            });

            // Each scan starts with today and moves backwards.
            var scanDate = DateTime.Today;

            try
            {             
                do
                {
                    List<ScanData> scanDatas = DataManager.GetData(CoreStatic.GetAllEngines(), scanDate);

                    ProcessData(scanDatas);

                    if (_settings.IsScanPastData.Value)
                    {
                        // Stepping back stops at DateTime.MinValue, where AddDays(-1) would throw.
                        if (scanDate > DateTime.MinValue)
                        {
                            scanDate = scanDate.AddDays(-1);
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }

                } while (_isRunning == true);
                return true;
            }
            catch (Exception ex)
            {
                // Errors are handed to the handler with the flag false, and the job still returns
                // true.
                Exceptions.ErrorHandler.Handle(ex, false);
                Console.Write(scanDate);
                return true;
            }
            finally
            {
                // On every exit path the flag is cleared and an idle status is reported.
                _isRunning = false;
                StatusChanged(this, new TaggingStatusEventArgs()
                {
                    IsActive = false,
                    StatusInfo = "Waiting for new recordings",
                });
            }
        }

        private void LoadNetworkIfneed()
        {
            // The thread count is only read when loading, so a changed TaggingCpuThreads value is
            // used only after the network has been unloaded.
            if (_deepNet.IsLoaded == false)
            {
                StatusChanged(this, new TaggingStatusEventArgs()
                {
                    IsActive = true,
                    StatusInfo = "Loading neural network...",
                });
                _deepNet.LoadNetwork(_settings.TaggingCpuThreads.Value);
                Logger.Logging.Log("Deep neural network loaded", Logger.eLogLevels.Info);
                StatusChanged(this, new TaggingStatusEventArgs()
                {
                    IsActive = true,
                    StatusInfo = "Neural network loaded",
                });
            }
        }

        private void ProcessData(List<ScanData> scanDatas)
        {
            for (int i = 0; i < scanDatas.Count; i++)
            {
                HistoryData historyData = scanDatas[i].Data;
                DataStorage dataStorage = scanDatas[i].Storage;

                var filePath = Path.Combine(historyData.FolderPath, historyData.MainFile.FileName);
                // The recording file of this row is opened so that ReadImageFromIndex below reads
                // from it.
                _videoCapture.OpenCameraString(filePath);
                Lib.ImageProcessing.MetaInfo metaInfo = MetaInfoConverter.StringToMetaInfo(historyData.MetaInfoSerialized);

                // Rows without contours are skipped without a status update.
                if (metaInfo.Contours != null && metaInfo.Contours.Count > 0)
                {
                    StatusChanged(this, new TaggingStatusEventArgs()
                    {
                        IsActive = true,
                        TotalCount = scanDatas.Count,
                        CurrentCount = i,
                        RecordingDate = historyData.CreationTime,
                        StatusInfo = "Scanning...",
                    });


                    // This pre-check avoids reading the image when no contour of the row needs
                    // tagging.
                    var any = metaInfo.Contours.Any(n =>
                    {
                        // User tags are never overwritten. AI or untagged contours last updated
                        // before RescanBeforDate are tagged again.
                        return (n.Tagger != eTaggers.User && n.Updated < _settings.RescanBeforDate.Value);
                    });

                    if (any == true)
                    {
                        using (var image = _videoCapture.ReadImageFromIndex(historyData.MainFile.Index))
                        {
                            if (image != null)
                            {
                                foreach (var contour in metaInfo.Contours)
                                {
                                    if (contour.Tagger != eTaggers.User && contour.Updated < _settings.RescanBeforDate.Value)
                                    {
                                        // The contour's bounding box is the region passed to the
                                        // network for prediction.
                                        var rect = Core.Wrapper.Statistics.GetBoundingRect(contour.ContourPoints.ToArray());
                                        var result = _deepNet.Predict(image, rect.Value);
                                        // Predictions under MinTagConfidencePerc are filtered out
                                        // when they are mapped to tags.
                                        contour.Tags = TagMapping.ConvertResponse(_settings.MinTagConfidencePerc.Value, result, _deepNet.Categories);
                                        // Stamping the time and the AI tagger makes later passes
                                        // skip this contour unless RescanBeforDate is moved past
                                        // it.
                                        contour.Updated = DateTime.Now;
                                        contour.Tagger = eTaggers.AI;
                                    }

                                    // Stopping inside a row still reaches the write below, so
                                    // contours tagged so far are saved.
                                    if (_isRunning == false)
                                    {
                                        break;
                                    }
                                }

                                var metaInfoS = MetaInfoConverter.Metainfo2String(metaInfo);
                                // The whole metadata string is rewritten, with an empty ROI
                                // string.
                                dataStorage.UpdateTagInfo(historyData.CreationTime, metaInfoS, string.Empty, eTaggers.AI);
                            }
                        }
                    }

                    if (_isRunning == false)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs a row with the storage of the engine it came from, so the update reaches the right
    /// database.
    /// </summary>
    class ScanData
    {
        public HistoryData Data { get; set; }

        public DataStorage Storage { get; set; }
    }

    /// <summary>
    /// CurrentCount is the zero-based index of the row being scanned; TotalCount is the number of
    /// rows in that day's pass.
    /// </summary>
    public class TaggingStatusEventArgs
    {
        public string DeviceName { get; set; }

        public DateTime? RecordingDate { get; set; }

        public string StatusInfo { get; set; }

        public bool IsActive { get; set; }

        public long TotalCount { get; set; }

        public long CurrentCount { get; set; }
    }
}
