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

namespace MainView.Controls.Live.ViewModes
{
    class CombinedViewMode
    {
        List<HistoryData> _historyStatistics;
        DisplayManager _displayManager;
        UpdateProcessor _updater;
        ProcessingEngine _selectedDevice;
        
        private CombinedViewMode(Control3DViewModel control3d)
        {
            _updater = new UpdateProcessor(10);
            _historyStatistics = new List<HistoryData>();
            _displayManager = new DisplayManager(control3d, eDisplayTypes.Display);
            _displayManager.RequestDisplayDataEvent += OnRequestDisplayData;
            _displayManager.Autoscroll = true;
        }

        private void OnRequestDisplayData(object sender, DisplayScrolledArgs e)
        {
            if (_historyStatistics != null)
            {
                HistoryData history = _historyStatistics.ToArray()[e.SourcePosition];
                DataRequest dataRequest = new DataRequest() { DataPourpose = eDataPurpose.DisplayData, HistoryInfo = history, RequestId = e.DisplayId, SourcePosition = e.SourcePosition, DisplayVM = e.DisplayVM };
                _selectedDevice.History.RequestManager.RequestForHistoryData(dataRequest);
            }
        }

        private void SelectEngine(ProcessingEngine selectedEngine)
        {
            if (_selectedDevice != null)
            {
                _selectedDevice.Live.DifferenceDetectedEvent -= OnDifferenceDetected;
                _selectedDevice.History.RequestManager.RequestedStatisticsIsReadyEvent -= OnHistoryStatisticsIsReadyEvent;
                _selectedDevice.History.RequestManager.RequestedDataIsReadyEvent -= OnHistoryDataIsReadyEvent;
            }

            _selectedDevice = selectedEngine;
            if (selectedEngine != null)
            {
                _selectedDevice.Live.DifferenceDetectedEvent += OnDifferenceDetected;
                _selectedDevice.History.RequestManager.RequestedStatisticsIsReadyEvent += OnHistoryStatisticsIsReadyEvent;
                _selectedDevice.History.RequestManager.RequestedDataIsReadyEvent += OnHistoryDataIsReadyEvent;
            }
        }

        private void OnHistoryStatisticsIsReadyEvent(object sender, RequestedStatistics e)
        {
            _historyStatistics = e.Statistics;
            _displayManager.Init(_historyStatistics.Count, _selectedDevice, null, true);
        }

        private void OnHistoryDataIsReadyEvent(object sender, IRequestedItem e)
        {
            _updater.AddItem(new ReportControl.Structures.UpdateItem() { RequestedItem = e });
        }
     
        private void OnDifferenceDetected(object sender, DetectionEventArgs e)
        {
            _historyStatistics.Add(e.DetectedHistoryData);
            _displayManager.Init(_historyStatistics.Count, _selectedDevice, null, false);
        }
    }
}
