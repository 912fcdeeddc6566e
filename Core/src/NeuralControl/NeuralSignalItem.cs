/*
 * Base buffer item for the control processor's jobs, holding a capture time and a Dispose that
 * does nothing.
 */
using System;
using Lib.Buffers;
using DataBase.Structures;

namespace Core.NeuralControl
{
    public class NeuralSignalItem : Lib.Buffers.Item, IDisposable
    {
        public bool BlockDispose { get; set; }
        public DateTime CaptureDateTime { get; set; }
        public void Dispose()
        {
        }
    }
}
