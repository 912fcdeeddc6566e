/*
 * Empty event data signalling that a full analysis pass has finished.
 */
using System;

namespace Core.NeuralControl.Structures
{
    public class DatasAnalyzedEventArgs : EventArgs
    {

    }
}
