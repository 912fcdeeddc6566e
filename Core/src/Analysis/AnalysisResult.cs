/*
 * Carries the outcome of one frame analysis: the difference percentage, flags for error,
 * difference and face, metadata holding contours, and optional diff and background images.
 */
using Lib.ImageProcessing;
using System.Drawing;
using Lib.Ip;

namespace Core.Analysis
{
    public class AnalysisResult
    {
        public AnalysisResult()
        {
            // MetaInfo is created up front so DiffAnalyzer.Analyze can set contours without a null
            // check.
            MetaInfo = new MetaInfo();
        }
        public double DifferenceInPerc { get; set; }
        public bool IsErrorWhileAnalysis { get; set; }
        public bool IsDifferenceDetected { get; set; }
        public bool IsFaceDetected { get; set; }
        public MetaInfo MetaInfo { get; set; }
        public string Faces { get; set; }
        public Image.CVImage DiffImage { get; set; }
        public Image.CVImage BackgroundImage { get; set; }
    }
}
