/*
 * Sorts history records into one set per category for training. For each category tag in input
 * order, it scans the records of every device and keeps those whose deserialized meta info has a
 * user-made contour with a tag whose ID equals the category name. The result always has one entry
 * per input category, in the same order, including categories with no records.
 */
using Core.NeuralControl.Structures;
using DataBase.Structures;
using Lib.ImageProcessing;
using Lib.StringConverters;
using Lib.Tagging;
using System.Collections.Generic;
using System.Linq;

namespace Core.NeuralControl.Extensions
{
    public class DataOrganizer
    {

        public static List<HistoryDataPerCategory> GetCategorySets(List<StatisticsPerDevice> StatisticsForDevices, List<CategoryTag> categories)
        {
            List<HistoryDataPerCategory> result = new List<HistoryDataPerCategory>(categories.Count);

            for (int i = 0; i < categories.Count; i++)
            {
                // A record tagged with several categories ends up in several sets, and its meta
                // info is deserialized again for every category.
                HistoryDataPerCategory hDpCategory = new HistoryDataPerCategory(categories[i]);
                CategoryTag cateogry = categories[i];
                foreach (StatisticsPerDevice statDataForDevice in StatisticsForDevices)
                {
                    foreach (HistoryData histData in statDataForDevice.StatisticsData)
                    {
                        // A detection belongs to the category when the user tagged one of its contours with it.
                        if (MetaInfoConverter.StringToMetaInfo(histData.MetaInfoSerialized).Contours.Any(n => n.Tagger == eTaggers.User && n.Tags.Any(t => t.ID == cateogry.Name)))
                        {
                            hDpCategory.HistoryDatas.Add(histData);
                        }
                    }
                }
                result.Add(hDpCategory);
            }
            return result;
            

        }
    }
}
