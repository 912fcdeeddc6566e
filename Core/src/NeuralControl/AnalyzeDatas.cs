/*
 * Signal item carrying the per-device statistics lists; NeuralControlProcessor.ProcessItem routes
 * it to its analysis pass.
 */
using Core.Image;
using Core.NeuralControl.Structures;
using DataBase.Structures;
using Lib.Buffers;
using System.Collections.Generic;

namespace Core.NeuralControl
{
    public class AnalyzeDatas : NeuralSignalItem
    {        
        public List<StatisticsPerDevice> StatisticsForDevices { get; set; }
    }
}
