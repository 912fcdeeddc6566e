/*
 * Common base for request answers, carrying the device id and the data purpose; its Dispose does
 * nothing, and RequestedData overrides it.
 */
namespace Core.Processes.Structures
{
    using System;
    using Core.Recording;
    using Lib.Buffers;
    using Logger;

    public class RequestedItem : EventArgs, IRequestedItem
    {
        public long requestId { get; set; }
        public eDataPurpose DataPurpose { get; set; }

        public String DeviceId { get; set; }

        public virtual void Dispose()
        {
        }
    }
}
