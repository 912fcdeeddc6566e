using Core.Image;
using Core.NeuralControl.Structures;
using DataBase.Structures;
using Lib.Buffers;
using Lib.ImageProcessing;
using System.Collections.Generic;

namespace Core.NeuralControl
{
    /// <summary>
    /// Introduces a Trainingscase for the NeuralNetwork.
    /// </summary>
    public class TrainNetwork : NeuralSignalItem
    {
        /// <summary>
        /// Max Itterations of Training a NeuralNetwork Batches.
        /// </summary>
        public int MaxIterations { get; set; }

        /// <summary>
        /// Number of Images that are trained in one Itteration.
        /// </summary>
        public int BatchSize { get; set; }

        /// <summary>
        /// Description of all Categories
        /// </summary>
        public List<CategoryTag> Categories { get; internal set; }

        /// <summary>
        /// List of StatisticData, each with a list of HistoryDatas.
        /// Here we find all categories and their historyDatas.
        /// </summary>
        public List<StatisticsPerDevice> StatisticsForDevices { get; set; }
    }
}
