/*
 * Exception type with only a parameterless constructor, carrying the base default message.
 */
using System;

namespace Exceptions
{
    public class BlankFrameException : Exception
    {
        public BlankFrameException() : base()
        {
        }
    }
}
