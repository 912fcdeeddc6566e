/*
 * Event payload that carries one detected HistoryData record and can also travel through Item
 * buffers.
 */
using DataBase.Structures;
using Lib.Buffers;
using System;

namespace Core.Processes
{
    public class DetectionEventArgs : EventArgs , Item, IDisposable
    {
        public HistoryData DetectedHistoryData { get; set; }

        public void Dispose()
        {
        }
    }
}
