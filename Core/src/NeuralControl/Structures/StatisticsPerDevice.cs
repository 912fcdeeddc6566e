/*
 * Collects one device's history records for a run. IsReady starts false and is set once the
 * device's statistics reply has filled StatisticsData, which stays null until then.
 */
using Core.Image;
using DataBase.Structures;
using System.Collections.Generic;

namespace Core.NeuralControl.Structures
{
    public class StatisticsPerDevice 
    {
        public StatisticsPerDevice(string deviceId)
        {
            DeviceId = deviceId;
            IsReady = false;
        }
        public bool IsReady { get; set; }
        /// <summary>
        /// List of mixed categories
        /// </summary>
        public List<HistoryData> StatisticsData { get; set; }
        public string DeviceId { get; set; }
    }
}
