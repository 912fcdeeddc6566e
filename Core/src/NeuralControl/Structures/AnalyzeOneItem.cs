/*
 * Queues one history record and its loaded image for network analysis.
 */
using Core.Image;
using DataBase.Structures;

namespace Core.NeuralControl.Structures
{
    public class AnalyzeOneItem : NeuralProcessorInputItem
    {
        public CVImage Image { get; set; }
        public HistoryData Data { get; set; }
    }
}
