/*
 * Event data carrying a delta, either for one trained record or as a batch average.
 */
using System;

namespace Core.NeuralControl.Structures
{
    public class TrainOneIsReadyEventArgs : EventArgs
    {
        public double Delta { get; set; }
    }
}
