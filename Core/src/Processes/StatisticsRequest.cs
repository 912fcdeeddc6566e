/*
 * Request for history statistics from CaptureDateTime to EndDateTime; its settable CaptureDateTime
 * hides the base one.
 */
namespace Core.Processes
{
    using Core.Recording;
    using Lib.Buffers;
    using System;

    public class StatisticsRequest : RequestItem
    {
        public eDataPurpose DataPourpose { get; set; }

        public DateTime CaptureDateTime { get; set; }

        public DateTime EndDateTime { get; set; }
    }
}
