/*
 * Queues one record and its image for training toward the category at TrainCategoryIndex out of
 * CategoryCount outputs.
 */
using Core.Image;
using DataBase.Structures;

namespace Core.NeuralControl.Structures
{
    public class TrainOneItem : NeuralProcessorInputItem
    {
        public CVImage Image { get; set; }
        public HistoryData Data { get; set; }
        public int TrainCategoryIndex { get; set; }
        public int CategoryCount { get; set; }
    }
}
