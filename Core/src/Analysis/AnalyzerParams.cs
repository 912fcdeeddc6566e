/*
 * Holds two private percentage settings: threshold and maximum difference.
 */
namespace Core.Analysis
{
    public class AnalyzerParams
    {
        double ThresholdInPerc { get; set; }
        double MaxDiffInPerc { get; set; }
    }
}
