/*
 * Event data carrying the average delta of one training batch.
 */
using System;

namespace Core.NeuralControl.Structures
{
    public class TrainOneBatchEventArgs : EventArgs
    {
        public double Delta { get; set; }
    }
}
