/*
 * Request for one recorded image, identified by its HistoryData, together with the category and
 * view model the answer is meant for.
 */
namespace Core.Processes
{
    using Core.Recording;
    using DataBase.Structures;
    using Lib.Buffers;
    using Lib.ViewModel.Interfaces;
    using System;

    public class DataRequest : RequestItem
    {
        public DataRequest()
        {
            // SourcePosition stays at -1 until a caller sets it.
            SourcePosition = -1;
        }

        public eDataPurpose DataPourpose { get; set; }
        public HistoryData HistoryInfo { get; set; }
        public long SourcePosition { get; set; }
        public int CategoryIndex { get; set; }
        public IDisplayViewModel DisplayVM { get; set; }
        /// <summary>
        /// Hides the base property and reads HistoryInfo.CreationTime, so HistoryInfo must be set
        /// before this is read; through a RequestItem reference the base property is used instead.
        /// </summary>
        public DateTime CaptureDateTime { get { return this.HistoryInfo.CreationTime; } }
    }
}
