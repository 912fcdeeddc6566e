/*
 * Drives the history screen: it asks the selected processing engine for one day of history
 * statistics, passes replies through background filtering and maps the filtered entries onto a set
 * of displays. HistoryVM calls UpdateFilter, which switches engine subscriptions and requests the
 * statistics. The reply is queued to UpdateProcessor, whose filtered result replaces
 * _filteredHistoryStatistics and reinitialises the DisplayManager. Displays then ask for image
 * data by position, and that data is queued back through UpdateProcessor to the display that
 * asked. Live detections from the engine take the same filtering path and are appended to the
 * list.
 */
using Core.CoreInterface;
using Core.CoreInterface.Structures;
using Core.Processes;
using Core.Recording;
using Lib.SystemComponentModel;
using DataBase;
using DataBase.Structures;
using Lib.Ip;
using Lib.StringConverters;
using Lib.Tagging;
using UIControls.AreaSelector;
using MainView.Control3D;
using MainView.Controls.ContentFilter;
using MainView.Controls.DevicesControl;
using MainView.Controls.Display;
using MainView.Controls.FrameHostControl;
using MainView.Controls.History.Structures;
using MainView.Controls.History.Updater;
using MainView.Controls.Live;
using MainView.Controls.Live.ViewModes;
using MainView.Controls.ReportControl;
using MainView.Controls.ReportControl.Structures;
using MainView.Controls.VideoDisplay;
using MainView.Helper;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Versioning;
using System.Windows.Media.Imaging;
using Logger;
using MainView.Controls.Live.Structures;
using MainView.Controls.History;
using System.Windows.Controls;
using Lib.Buffers;
using System.Collections.Generic;
using Core.Processes.Structures;
using Core.ImagingCore;
using System.Windows;
using System.Data.Common;
using System.CodeDom;
using System.Data.SqlTypes;
using Core.Tools;
using Lib.Processes;
using MainView.Controls.History.Processors;
using System.Collections.Concurrent;
using Exceptions;
using Core.Tagging;

namespace MainView.Controls.History
{
    class HistoryModel
    {
        /// <summary>
        /// Its initialised count is kept equal to _filteredHistoryStatistics.Count, because display
        /// positions index into that list.
        /// </summary>
        DisplayManager _displayManager;
        /// <summary>
        /// Engine whose events are currently subscribed; stays null until UpdateFilter finds an
        /// engine for the filter's device id.
        /// </summary>
        ProcessingEngine _selectedDevice;
        /// <summary>
        /// Applies the scene, tag and area filters and routes image data to displays; it raises the
        /// filtered-result events handled below.
        /// </summary>
        UpdateProcessor _updater = null;
        /// <summary>
        /// Computes the entry count shown in the view model's AreaEntriesCount.
        /// </summary>
        ReportControlUpdateProcessor _reportUpdater = null;
        List<HistoryData> _unfilteredHistoryStatistics;
        /// <summary>
        /// List that display positions index into; it stays null until the first filtered result
        /// arrives, which is why the handlers check for null.
        /// </summary>
        List<HistoryData> _filteredHistoryStatistics;
        HistoryVM _vm = null;
        Control3DViewModel _control3d;
        HistoryFilter _filter;

        /// <summary>
        /// Displays are created asynchronously, and all handlers are wired here once for the
        /// lifetime of the model.
        /// </summary>
        public HistoryModel(HistoryVM vm , Control3DViewModel control3d)
        {
            _vm = vm;
            _control3d = control3d;
            _displayManager = new DisplayManager(control3d, Control3D.Structures.eDisplayTypes.History);
            _displayManager.CreateDisplaysAsync(7, 5);
            _displayManager.DisplayPosChangedEvent += OnDisplayPosChanged;
            _displayManager.RequestDisplayDataEvent += OnRequestDisplayData;
            
            _updater = new UpdateProcessor(10);
            _updater.FilteredStatisticsReady += OnFilteredStatisticsReady;
            _updater.FilteredDetectionEventt += OnFilteredDetectionEvent;

            _reportUpdater = new ReportControlUpdateProcessor(new ItemBuffer(10, "Report buffer"));
            _reportUpdater.FilterResultEvent += OnFilterResult;
        }

        private void OnFilterResult(object sender, FilterResultArgs e)
        {
            _vm.AreaEntriesCount = e.EntriesCount;
        }
        /// <summary>
        /// SourcePosition must be a valid index into the filtered list. The display id is sent as
        /// RequestId so that UpdateProcessor can later drop the reply if that display has moved on
        /// to other content.
        /// </summary>
        private void OnRequestDisplayData(object sender, DisplayScrolledArgs e)
        {
            if (_filteredHistoryStatistics != null)
            {
                HistoryData historyInfo = _filteredHistoryStatistics.ToArray()[e.SourcePosition]; 
                var dataRequest = new DataRequest()
                {
                    RequestId = e.DisplayId,
                    SourcePosition = e.SourcePosition,
                    DataPourpose = eDataPurpose.History,
                    HistoryInfo = historyInfo,
                    DisplayVM = e.DisplayVM
                };
                _selectedDevice.History.RequestManager.RequestForHistoryData(dataRequest);
            }
        }

        /// <summary>
        /// A live detection that passed the filters is appended only when no entry with the same
        /// SceneNr is already listed and its creation date equals the filter's date, so detections
        /// from other days never extend the list. The display count is then reinitialised, and the
        /// bound collection is updated through DispatcherService.
        /// </summary>
        private void OnFilteredDetectionEvent(object sender, FilterStatisticResultArgs e)
        {
            if (_filteredHistoryStatistics != null && _filteredHistoryStatistics.Count(n => n.SceneNr == e.FilteredData.SceneNr) == 0)
            {
                if (e.FilteredData.CreationTime.Date == _filter.DateTime.Date)
                {
                    _filteredHistoryStatistics.Add(e.FilteredData);

                    _displayManager.Init(_filteredHistoryStatistics.Count, _selectedDevice, null, false);

                    DispatcherService.Invoke(() =>
                    {
                        _vm.SelectedHistoryDatas.Add(e.FilteredData);
                    });
                }
            }
        }

        /// <summary>
        /// The model keeps its own list copy, while the view model receives the processor's
        /// collection instance; a later live detection is added to each of the two separately.
        /// </summary>
        private void OnFilteredStatisticsReady(object sender, FilterStatisticResultsArgs e)
        {
            _filteredHistoryStatistics = e.FilteredData.ToList();
            _displayManager.Init(e.FilteredData.Count, _selectedDevice, null, true);

            DispatcherService.Invoke(() =>
            {
                _vm.SelectedHistoryDatas = e.FilteredData;
            });
        }

        /// <summary>
        /// Refreshes the first and last time labels from the positions the display manager
        /// currently shows.
        /// </summary>
        private void OnDisplayPosChanged(object sender, EventArgs e)
        {
            if (_filteredHistoryStatistics != null && _filteredHistoryStatistics.Count >= 0)
            {
                _vm.TopDate = GetTime(_displayManager.DisplayTop);
                _vm.BottomDate = GetTime(_displayManager.DisplayBottom);
            }
        }

        /// <summary>
        /// Clamps the position to the list: with 5 entries, pos 2 gives entry 2, pos 7 gives the
        /// last entry and pos -1 gives the first. An empty list yields DateTime.Now.
        /// </summary>
        private DateTime GetTime(int pos)
        {
            if (_filteredHistoryStatistics.Count > 0)
            {
                if (_filteredHistoryStatistics.Count > pos && pos >= 0)
                {
                    return _filteredHistoryStatistics[pos].CreationTime;
                }
                else if (_filteredHistoryStatistics.Count <= pos && pos >= 0)
                {
                    return _filteredHistoryStatistics.Last().CreationTime;
                }
                else if (_filteredHistoryStatistics.Count > 0 && pos < 0)
                {
                    return _filteredHistoryStatistics.First().CreationTime;
                }
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Moves the displays so they start at the entry closest in time of day to the chosen time.
        /// </summary>
        internal void OnTimeChanged(DateTime value)
        {
            if(_filteredHistoryStatistics != null && _filteredHistoryStatistics.Count > 0)
            {
                var index = GetClosestIndex(value);
                _displayManager.Init(_filteredHistoryStatistics.Count, _selectedDevice, index, true);
            }    

        }
        /// <summary>
        /// Only the time of day is compared, not the date. Example: entries at 08:00:00 and
        /// 08:00:30 with a target of 08:00:20 give differences of -20 s and 10 s, squared 400 and
        /// 100, so index 1 is returned. Because the test is a strict less-than, the earlier index
        /// wins a tie.
        /// </summary>
        private int GetClosestIndex(DateTime time)
        {
            int position = -1;
            double min = Int32.MaxValue;
            int i = 0;
            foreach(HistoryData data in _filteredHistoryStatistics)
            {
                double difference = (data.CreationTime.TimeOfDay - time.TimeOfDay).TotalSeconds;
                double squared = difference * difference;
                if (squared < min)
                {
                    position = i;
                    min = squared;
                }
                 i++;
            }
            return position;
        }
        /// <summary>
        /// The old engine's handlers are removed and its history flag is cleared before the switch.
        /// UpdateFilter calls this on every filter change, even for the same engine, so removing
        /// before adding keeps each handler registered once.
        /// </summary>
        private void SelectEngine(ProcessingEngine selectedEngine)
        {
            if (_selectedDevice != null)
            {
                _selectedDevice.Live.DifferenceDetectedEvent -= OnDifferenceDetected;
                _selectedDevice.History.FileCompletedEvent -= OnFileCompletedEvent;
                _selectedDevice.History.RequestManager.RequestedStatisticsIsReadyEvent -= OnHistoryStatisticsIsReadyEvent;
                _selectedDevice.History.RequestManager.RequestedDataIsReadyEvent -= OnHistoryDataIsReadyEvent;  
                _selectedDevice.Settings.IsHistoryActive.Value = false;
            }

            _selectedDevice = selectedEngine;
            if (selectedEngine != null)
            {
               _selectedDevice.Live.DifferenceDetectedEvent += OnDifferenceDetected;
               _selectedDevice.History.FileCompletedEvent += OnFileCompletedEvent;
               _selectedDevice.History.RequestManager.RequestedStatisticsIsReadyEvent += OnHistoryStatisticsIsReadyEvent;
               _selectedDevice.History.RequestManager.RequestedDataIsReadyEvent += OnHistoryDataIsReadyEvent;
                
                _selectedDevice.Settings.IsHistoryActive.Value = true;
            }      
        }

        /// <summary>
        /// Refreshes the display that shows the completed file id, on the dispatcher.
        /// </summary>
        private void OnFileCompletedEvent(object sender ,long id)
        {
            DispatcherService.Invoke(() => {                
                _displayManager.UpdateDisplay(id, false);
            });
        }

        /// <summary>
        /// Image data for a display goes through the updater together with the current filter,
        /// which lets that display's area selector receive the image.
        /// </summary>
        private void OnHistoryDataIsReadyEvent(object sender, IRequestedItem e)
        {
            _updater.AddItem(new UpdateItem() { RequestedItem = e , Filter = _filter});
        }

        /// <summary>
        /// Sets the image only while none is shown yet, so the first image delivered wins.
        /// </summary>
        public void UpdateAreaSelector(BitmapImage image)
        {
            if(_vm.SelectedImage == null)
            {
                DispatcherService.Invoke(() => {
                    _vm.SelectedImage = image;  
                });
            }
        }

        /// <summary>
        /// Replies requested for other purposes are ignored. The same statistics feed both the
        /// display filtering and the report count, which receives the selected areas, the engine
        /// and the date.
        /// </summary>
        private void OnHistoryStatisticsIsReadyEvent(object sender, RequestedStatistics e)
        {
            if (e.Statistics != null && e.Request?.DataPourpose == eDataPurpose.History)
            {
                _unfilteredHistoryStatistics = e.Statistics;

                _updater.AddItem(new UpdateItem() { RequestedItem = e , Filter = _filter});
                _reportUpdater.AddItem(new ReportUpdateItem() { RequestedItem = e, SelectedAreas = _filter.SelectedAreas, SelectedEngine = _selectedDevice, SelectedDate = _filter.DateTime });
            }
        }

        /// <summary>
        /// The raw list, once it exists, gains the detection before the updater decides whether it
        /// passes the filter.
        /// </summary>
        private void OnDifferenceDetected(object sender, DetectionEventArgs e)
        {
            _unfilteredHistoryStatistics?.Add(e.DetectedHistoryData);
            _updater.AddItem(new UpdateItem() { RequestedItem = e, Filter = _filter });
        }

        /// <summary>
        /// The request spans the whole calendar day of the filter date, from midnight to the next
        /// midnight, whatever time of day is selected; for example a filter time of 14:35 still
        /// requests 00:00 to 24:00 of that day.
        /// </summary>
        internal void UpdateFilter(HistoryFilter filter)
        {
            _filter = filter;
            SelectEngine(CoreStatic.GetEngine(filter.DeviceId)); 
            if (_selectedDevice != null)
            {
                _selectedDevice.History.RequestManager.RequestForHistoryStatistics(filter.DateTime.Date.AddHours(0), filter.DateTime.Date.AddHours(24), eDataPurpose.History);
            }
        }

        /// <summary>
        /// Detaches the engine, which clears its history flag, resets the displays to zero entries
        /// and hides them.
        /// </summary>
        public void Release()
        {
            SelectEngine(null);
            _displayManager.Init(0, null, null, false);
            _displayManager.HideDisplays();
        }

        /// <summary>
        /// Any failure while showing the displays is logged rather than thrown.
        /// </summary>
        public void Init()
        {
            try
            {
                _displayManager.ShowDisplaysAsync();
            }
            catch(Exception ex)
            {
                Logging.Log(ex);
            }           
        }
    }
}
