/*
 * Queue item that asks DataBaseProcess to update the tag of the history entry at CaptureDateTime;
 * its Dispose does nothing.
 */
namespace Core.Processes.Structures
{
    using Lib.Buffers;
    using Lib.Tagging;
    using System;

    public class UpdateTagDbItem : Item
    {
        public DateTime CaptureDateTime { get; set; }
        public String Contours { get; set; }
        public eTaggers Tagger { get; set; }
        public bool BlockDispose{ get; set; }

        public void Dispose()
        {
        }
    }
}
