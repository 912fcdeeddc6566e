/*
 * Worker stage that takes ReportUpdateItem entries from an ItemBuffer. For statistics requests it
 * counts the history rows whose contours touch any user-selected area. ProcessItem stores the item
 * in _updateItem, and FilterAndUpdateData reads the selected areas from that field, so it works on
 * the item of the current ProcessItem call. The count is raised through FilterResultEvent on the
 * dispatcher thread.
 */
using Core.Processes;
using Core.Processes.Structures;
using Core.Tools;
using DataBase.Structures;
using Lib.Buffers;
using Lib.ImageProcessing;
using Lib.Processes;
using Lib.StringConverters;
using MainView.Controls.History.Structures;
using MainView.Controls.ReportControl.Structures;
using MainView.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using UIControls.AreaSelector;

namespace MainView.Controls.ReportControl
{
    /// <summary>
    /// Result of one area filter. The processor below fills only EntriesCount.
    /// </summary>
    public class FilterResultArgs
    {
        public int EntriesCount { get; set; }   
        public DateTime TopDate { get; set; }   
        public DateTime BottomDate { get; set; }    
    }
    class ReportControlUpdateProcessor : ProcessingBaseExt
    {

        /// <summary>
        /// The item being handled, shared between ProcessItem and FilterAndUpdateData.
        /// </summary>
        ReportUpdateItem _updateItem = null;
        public event EventHandler<FilterResultArgs> FilterResultEvent;

        public ReportControlUpdateProcessor(ItemBuffer inputBuffer) : base(inputBuffer, true)
        {
            _name = "ReportControlUpdateProcessor";
        }


        protected override void ProcessItem(Item item)
        {
            _updateItem = item as ReportUpdateItem;

            // Image requests have their bitmap cleared, and statistics requests are filtered by
            // area.
            if (_updateItem.RequestedItem is RequestedData)
            {
                (_updateItem.RequestedItem as RequestedData).BitmapImage = null;
            }
            else if (_updateItem.RequestedItem is RequestedStatistics)
            {
                RequestedStatistics histData = _updateItem.RequestedItem as RequestedStatistics;
                // A null list means nothing is filtered and no event is raised.
                if (histData.Statistics != null)
                {
                    FilterAndUpdateData(histData.Statistics);
                }
            }
            else if (_updateItem.RequestedItem is DetectionEventArgs)
            {
            }
        }

        private void FilterAndUpdateData(List<HistoryData> histData)
        {
            if (histData != null)
            {
                ObservableCollection<HistoryData> selectionResult = new ObservableCollection<HistoryData>();
                // The areas are converted to plain rectangles once, before the loop, for use in
                // the intersection test.
                List<System.Windows.Rect> areas = _updateItem.SelectedAreas.Select(n => n.Rectangle).ToList();
                foreach (HistoryData item in histData)
                {
                    MetaInfo mi = MetaInfoConverter.StringToMetaInfo(item.MetaInfoSerialized);
                    // Rows without contours cannot touch any area, so they are skipped.
                    if (mi.Contours.Count > 0)
                    {
                        // A row matches if at least one contour intersects at least one area. For
                        // example, a row with three contours where only the second touches an area
                        // is counted once.
                        bool isSelected = mi.Contours.Any(n => PolygonTest.IsIntersect(n.ContourPoints.ToArray(), areas));
                        if (isSelected)
                        {
                            selectionResult.Add(item);
                        }
                    }
                }

                // The event is raised on the UI thread so its handlers can update bound controls
                // directly.
                DispatcherService.Invoke(() =>
                {
                    if (FilterResultEvent != null)
                    {
                        FilterResultEvent.Invoke(this, new FilterResultArgs { EntriesCount = selectionResult.Count });
                    }
                });

            }
        }
    }
}
