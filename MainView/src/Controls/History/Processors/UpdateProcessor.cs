/*
 * Background processor that handles the items HistoryModel queues, by payload type: image data is
 * routed to the display that requested it, a full day of statistics is scene-, tag- and
 * area-filtered and published through FilteredStatisticsReady, and a single live detection is tag-
 * and area-filtered and published through FilteredDetectionEventt. The raw statistics from the
 * last day request are kept and passed along with each later display update.
 */
using Core.Processes;
using Core.Processes.Structures;
using Core.Tagging;
using Core.Tools;
using DataBase.Structures;
using Lib.Buffers;
using Lib.Ip;
using Lib.Processes;
using Lib.StringConverters;
using Logger;
using MainView.Controls.Display;
using MainView.Controls.History.Structures;
using MainView.Controls.History.Updater;
using MainView.Controls.ReportControl.Structures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MainView.Controls.History.Processors
{
    class UpdateProcessor : ProcessingBaseExt
    {
        /// <summary>
        /// Rebuilt for each statistics reply; the same instance becomes the view model's
        /// SelectedHistoryDatas.
        /// </summary>
        public ObservableCollection<HistoryData> _statisticsData;
        private ObservableCollection<HistoryData> _unfilteredData;
        public event EventHandler<FilterStatisticResultsArgs> FilteredStatisticsReady;
        public event EventHandler<FilterStatisticResultArgs> FilteredDetectionEventt;
         
        public UpdateProcessor(int bufferSize) :
            base(bufferSize, true)
        {
            _name = "HistoryUpdateProcessor";
        }
        /// <summary>
        /// When TagId is null, the input list itself is returned, not a copy. Otherwise each
        /// entry's serialized meta info is parsed and stored on the entry, and the entry is kept
        /// once if any contour carries the tag with confidence strictly above the threshold: with a
        /// threshold of 0.5, a tag at 0.5 fails and one at 0.51 passes. The Contains check stops an
        /// entry being added twice when several contours match.
        /// </summary>
        private List<HistoryData> ContentFilter(List<HistoryData> historyDatas, HistoryFilter filter)
        {
            List<HistoryData> filteredStatistics = new List<HistoryData>();
            if (filter.TagId == null)
            {
                filteredStatistics = historyDatas;
            }
            else
            {
                foreach (HistoryData stat in historyDatas)
                {
                    stat.MetaInfo = MetaInfoConverter.StringToMetaInfo(stat.MetaInfoSerialized);
                    foreach (Contour contour in stat.MetaInfo.Contours)
                    {
                        if (contour.Tags != null)
                        {
                            foreach (Lib.Tagging.Tag t in contour.Tags)
                            {
                                if (t.ID == filter.TagId && t.Confidence > filter.Confidence && !filteredStatistics.Contains(stat))
                                {
                                    filteredStatistics.Add(stat);
                                }
                            }
                        }
                    }
                }
            }
            return filteredStatistics;
        }
        protected override void ProcessItem(Item item)
        {
            UpdateItem updateItem = item as UpdateItem;
            if (updateItem.RequestedItem is RequestedData)
            {
                RequestedData requestedData = updateItem.RequestedItem as RequestedData;
                ImageDisplayViewModel displayVM = requestedData.Request.DisplayVM as ImageDisplayViewModel;
                // A display is updated only if it still shows the content this request was made
                // for; HistoryModel set RequestId from the display id, so replies that arrive
                // after the display has scrolled are dropped.
                if (displayVM != null && 
                    displayVM.ContentId == requestedData.Request.RequestId)
                {
                    displayVM.Update(requestedData, _unfilteredData);
                    updateItem.Filter?.UpdateAreaSelector(displayVM.ImageSource);
                }
                // The image's native matrix is released whether or not a display used it.
                if (requestedData.Image != null)
                {
                    requestedData.Image.DisposeMatPtr();
                }
            }
            else if (updateItem.RequestedItem is RequestedStatistics)
            {
                // A copy of the unfiltered statistics is kept for later display updates.
                _unfilteredData = new ObservableCollection<HistoryData>((updateItem.RequestedItem as RequestedStatistics).Statistics);
                List<HistoryData> historyDatas = DataManager.SceneFilter((updateItem.RequestedItem as RequestedStatistics).Statistics);
                List<HistoryData> filteredContent = ContentFilter(historyDatas, updateItem.Filter);
                _statisticsData = new ObservableCollection<HistoryData>();
                foreach (HistoryData data in filteredContent)
                {
                    // An entry is kept only when every selected area intersects at least one of
                    // its contours.
                    if (DataFilter.IsIntersected(MetaInfoConverter.StringToMetaInfo(data.MetaInfoSerialized).Contours, updateItem.Filter.SelectedAreas))
                    {
                        _statisticsData.Add(data);
                    }
                }
                if (FilteredStatisticsReady != null)
                {
                    FilteredStatisticsReady.Invoke(this, new FilterStatisticResultsArgs() { FilteredData = _statisticsData });
                }
            }
            else if(updateItem.RequestedItem is DetectionEventArgs)
            {
                // A live detection passes through the same tag and area filters, applied to a
                // one-entry list.
                DetectionEventArgs args = updateItem.RequestedItem as DetectionEventArgs;
                HistoryData data = args.DetectedHistoryData;
                if (ContentFilter(new List<HistoryData> { data }, updateItem.Filter).Count > 0)
                {
                    if (DataFilter.IsIntersected(MetaInfoConverter.StringToMetaInfo(data.MetaInfoSerialized).Contours, updateItem.Filter.SelectedAreas))
                    {
                        FilteredDetectionEventt.Invoke(this, new FilterStatisticResultArgs() { FilteredData = data });
                    }
                }

            }
        }
    }
}
