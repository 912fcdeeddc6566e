/*
 * Combined mode shows the selected engine's history records for today on a scrolling set of 3D
 * displays. Create subscribes to the engine's detection and history events and requests today's
 * statistics. When they arrive, DisplayManager is initialised with their count. DisplayManager
 * then asks for data by position, and each answer is queued on UpdateProcessor. Live detections
 * append a record and initialise it again. Release unsubscribes, clears the displays and hides
 * them.
 */
using DataBase.Structures;
using MainView.Controls.History.Processors;
using MainView.Controls.ReportControl;
using MainView.Positioning;
using Core.Processes;
using Core.Processes.Structures;
using Core.Recording;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MainView.Control3D;
using MainView.Control3D.Structures;
using MainView.Controls.Live.Structures;
using MainView.Helper;
using Core.CoreInterface;

namespace MainView.Controls.Live.ViewModes
{
    class CombinedViewMode : ViewModeBase, IViewMode
    {
        List<HistoryData> _historyStatistics;
        DisplayManager _displayManager;
        UpdateProcessor _updater;
        ProcessingEngine _selectedDevice;
        Control3DViewModel _control3d;

        public eLiveMode Mode { get; set; } = eLiveMode.Combined;
        
        public CombinedViewMode(Control3DViewModel control3d)
        {
            _control3d = control3d;
            _updater = new UpdateProcessor(10);
            _historyStatistics = new List<HistoryData>();
            _displayManager = new DisplayManager(control3d, eDisplayTypes.Display);
            _displayManager.RequestDisplayDataEvent += OnRequestDisplayData;
            _displayManager.Autoscroll = true;
            // The displays are created here, once, so they exist before the first Create.
            _displayManager.CreateDisplaysAsync(7, 5);
        }

        protected override bool Create(string id)
        {
            // If id matches no engine, SelectEngine receives null, so nothing is subscribed and no
            // statistics are requested.
            SelectEngine(CoreStatic.GetEngine(id));
            _displayManager.ShowDisplaysAsync();
            if (_selectedDevice != null)
            {
                // Requests from midnight today to midnight the next day, for the Display purpose.
                _selectedDevice.History.RequestManager.RequestForHistoryStatistics(DateTime.Today, DateTime.Today.AddHours(24), eDataPurpose.Display);
            }
            return true;
        }

        protected override bool Release(string id)
        {
            SelectEngine(null);
            _control3d.ExitFullScreen();
            // A count of 0 and no engine empty the displays before they are hidden.
            _displayManager.Init(0, null, null, false);
            DispatcherService.Invoke(() => _displayManager.HideDisplays());
            return true;
        }

        private void OnRequestDisplayData(object sender, DisplayScrolledArgs e)
        {
            if (_historyStatistics != null)
            {
                // SourcePosition indexes a snapshot of the current list, so it must stay below the
                // count last passed to Init.
                HistoryData history = _historyStatistics.ToArray()[e.SourcePosition];
                DataRequest dataRequest = new DataRequest() { DataPourpose = eDataPurpose.Display, HistoryInfo = history, RequestId = e.DisplayId, SourcePosition = e.SourcePosition, DisplayVM = e.DisplayVM };
                _selectedDevice.History.RequestManager.RequestForHistoryData(dataRequest);
            }
        }

        /// <summary>
        /// Detaches all three handlers from the previous engine and clears its IsHistoryActive
        /// before attaching to the new engine, so at most one engine feeds this mode. Passing null
        /// only detaches.
        /// </summary>
        private void SelectEngine(ProcessingEngine selectedEngine)
        {
            if (_selectedDevice != null)
            {
                _selectedDevice.Live.DifferenceDetectedEvent -= OnDifferenceDetected;
                _selectedDevice.History.RequestManager.RequestedStatisticsIsReadyEvent -= OnHistoryStatisticsIsReadyEvent;
                _selectedDevice.History.RequestManager.RequestedDataIsReadyEvent -= OnHistoryDataIsReadyEvent;
                _selectedDevice.Settings.IsHistoryActive.Value = false;
            }

            _selectedDevice = selectedEngine;
            if (selectedEngine != null)
            {
                _selectedDevice.Live.DifferenceDetectedEvent += OnDifferenceDetected;
                _selectedDevice.History.RequestManager.RequestedStatisticsIsReadyEvent += OnHistoryStatisticsIsReadyEvent;
                _selectedDevice.History.RequestManager.RequestedDataIsReadyEvent += OnHistoryDataIsReadyEvent;
                _selectedDevice.Settings.IsHistoryActive.Value = true;
            }
        }

        private void OnHistoryStatisticsIsReadyEvent(object sender, RequestedStatistics e)
        {
            // Results that have no statistics, or that were requested for another purpose, are
            // ignored.
            if (e.Statistics == null || e.Request?.DataPourpose != eDataPurpose.Display) return;
            _historyStatistics = e.Statistics;
            // Replaces the list. This means detections appended before the statistics arrived are
            // dropped. Init gets true here and false from OnDifferenceDetected.
            _displayManager.Init(_historyStatistics.Count, _selectedDevice, null, true);
        }

        private void OnHistoryDataIsReadyEvent(object sender, IRequestedItem e)
        {
            _updater.AddItem(new ReportControl.Structures.UpdateItem() { RequestedItem = e });
        }
     
        private void OnDifferenceDetected(object sender, DetectionEventArgs e)
        {
            // Each detection adds one record, for example growing the count from 12 to 13, before
            // Init runs again.
            _historyStatistics.Add(e.DetectedHistoryData);
            _displayManager.Init(_historyStatistics.Count, _selectedDevice, null, false);
        }
    }
}
