/*
 * Event data carrying one live detection that passed the history filters.
 */
using DataBase.Structures;
using System;

namespace MainView.Controls.History.Processors
{
    class FilterStatisticResultArgs : EventArgs
    {
        public HistoryData FilteredData { get; set; }
    }
}
