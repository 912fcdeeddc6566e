using Lib.Buffers;
using System;

namespace Core.Processes
{
    /// <summary>
    /// All requests coming from external requesting rgb client library
    /// </summary>
    public interface IRequest : Item, IDisposable
    {
        /// <summary>
        /// Both ids are strings here, unlike the Int64 id in IRequestedItem.
        /// </summary>
        string DeviceId { get; set; }
        string RequestId { get; set; }
    }
}
