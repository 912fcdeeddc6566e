using Core.NeuralControl.Structures;
using DataBase.Structures;
using Lib.ImageProcessing;
using System.Collections.Generic;

namespace Core.NeuralControl.Extensions
{
    public class DataOrganizer
    {

        public static List<HistoryDataPerCategory> GetCategorySets(List<StatisticsPerDevice> StatisticsForDevices, List<CategoryTag> categories)
        {
            List<HistoryDataPerCategory> result = new List<HistoryDataPerCategory>(categories.Count);

            for (int i = 0; i < categories.Count; i++)
            {
                HistoryDataPerCategory hDpCategory = new HistoryDataPerCategory(categories[i]);
                CategoryTag cateogry = categories[i];
                foreach (StatisticsPerDevice statDataForDevice in StatisticsForDevices)
                {
                    foreach (HistoryData histData in statDataForDevice.StatisticsData)
                    {

                    }
                }
                result.Add(hDpCategory);
            }
            return result;
            

        }
    }
}
