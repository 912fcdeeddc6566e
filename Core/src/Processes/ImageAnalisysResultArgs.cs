/*
 * Event payload pairing an AnalysisResult with a CaptureItem.
 */
using System;
using Core.Analysis;
using Core.Capture;
using Lib.ImageProcessing;

namespace Core.Processes
{
    public class ImageAnalisysResultArgs : EventArgs
    {
        public AnalysisResult Results { get; set; }
        public CaptureItem Item { get; set; }
    }
}
