using Core.Analyzer.DeepNet;
using System.Collections.Generic;

namespace Core.NeuralControl.Structures
{
    /// <summary>
    /// Groups training samples; TrainDatas stays null until assigned.
    /// </summary>
    public class TrainCategory
    {
        /// <summary>
        /// List of TrainDatas with the same category
        /// </summary>
        public List<TrainData> TrainDatas { get; set; }
    }
}
