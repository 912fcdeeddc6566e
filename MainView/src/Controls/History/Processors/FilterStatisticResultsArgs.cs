/*
 * Event data carrying the full filtered set of history entries for one day.
 */
using DataBase.Structures;
using System;
using System.Collections.ObjectModel;

namespace MainView.Controls.History.Processors
{
    class FilterStatisticResultsArgs : EventArgs
    {
        public ObservableCollection<HistoryData> FilteredData { get; set; }
    }
}
