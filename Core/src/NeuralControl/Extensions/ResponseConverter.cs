/*
 * Converts between a category index and the network's output vector: ToResponse builds a one-hot
 * target and ToTags ranks an output vector back into scored category tags.
 */
using Lib.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.NeuralControl.Extensions
{
    public class ResponseConverter
    {
        /// <summary>
        /// Converts one int categoryIndex to a float response.
        /// </summary>
        public static float[] ToResponse(int categIdx, int categCount)
        {
            float[] response = new float[categCount];
            Array.Clear(response, 0, response.Length);
            // Example: categIdx 2 with categCount 4 gives {0, 0, 1, 0}; an index outside
            // 0..categCount-1 throws IndexOutOfRangeException.
            response[categIdx] = 1.0f;
            return response;
        }
        public static List<CategoryTag> ToTags(int maxTagCount, float[] response, List<string> categories)
        {
            List<CategoryTag> categoryTagList = new List<CategoryTag>();
            for (int i = 0; i < categories.Count; i++)
            {
                categoryTagList.Add(new CategoryTag(
                    i,
                    categories[i], response[i]));
            }
            // The response needs at least categories.Count entries. With response {0.1, 0.7, 0.2}
            // and maxTagCount 2, the result is the tags for indices 1 and 2, highest first.
            return categoryTagList.OrderByDescending(n => n.Probability).ToList().Take(maxTagCount).ToList();
        }

    }
}
