/*
 * Buffered stage that raises ReadyToDisplay for each processed item and logs exceptions reported
 * through OnException instead of rethrowing them.
 */
using System;

using Core.Capture;

using Lib.Buffers;
using Lib.Processes;

using Logger;

namespace Core.Processes
{
    public class DisplayProcess : ProcessingBaseExt
    {
        public event EventHandler<CaptureItem> ReadyToDisplay;

        public DisplayProcess(int bufferSize) : base(bufferSize, true)
        {
            _name = "DISPLAY_BUFFER";
        }

        protected override void ProcessItem(Item item)
        {
            // The 'as' cast yields null for any item that is not a CaptureItem, and that null is
            // still raised.
            var input = item as CaptureItem;
            ReadyToDisplay(this, input);
        }

        protected override void OnException(Exception e)
        {
            Logging.Log(e);
            return;
        }
    }
}
