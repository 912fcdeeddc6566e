/*
 * Event data carrying a delta value for one trained batch.
 */
using System;

namespace Core.NeuralControl.Structures
{
    public class OneBatchTrainedEventArgs : EventArgs
    {
        public double Delta { get; set; }
    }    
}
