/*
 * Base buffer item for single-record work queued on NeuralProcessor, holding a capture time and a
 * Dispose that does nothing.
 */
using Core.Image;
using DataBase.Structures;
using Lib.Buffers;
using Lib.Tagging;
using System;

namespace Core.NeuralControl.Structures
{
    public class NeuralProcessorInputItem : Item, IDisposable
    {
        public bool BlockDispose { get; set; }
        public DateTime CaptureDateTime { get; set; }
        public void Dispose()
        {
        }
    }


}
