/*
 * Base request passed through processing queues. Its Dispose does nothing, and CaptureDateTime has
 * no setter, so it keeps its default unless a subclass hides it.
 */
namespace Core.Processes
{
    using Core.Recording;
    using Lib.Buffers;
    using Lib.ViewModel.Interfaces;
    using System;

    public class RequestItem : IRequest
    {
        public string DeviceId { get; set; }
        public string RequestId { get; set; }
        public bool BlockDispose { get; set; }
        public DateTime CaptureDateTime { get; }

        public void Dispose()
        {
        }
    }
}
