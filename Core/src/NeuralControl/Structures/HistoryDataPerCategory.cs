/*
 * Pairs a category tag with the history records tagged with it; the list starts empty so callers
 * can add to it directly.
 */
using DataBase.Structures;
using Lib.ImageProcessing;
using System.Collections.Generic;

namespace Core.NeuralControl.Structures
{
    public class HistoryDataPerCategory
    {
        public HistoryDataPerCategory(CategoryTag category)
        {
            HistoryDatas = new List<HistoryData>();
            this.Category = category;
        }
        public List<HistoryData> HistoryDatas { get; set; }
        public CategoryTag Category { get; set; }
    }
}
