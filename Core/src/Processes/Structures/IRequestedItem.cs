/*
 * Contract for buffer items carrying a 64-bit request id, also disposable.
 */
using Lib.Buffers;
using System;

namespace Core.Processes.Structures
{
    public interface IRequestedItem : Item, IDisposable
    {
        Int64 requestId { get; set; }
    }
}
