/*
 * Exception type with only a parameterless constructor, adding nothing to Exception.
 */
using System;

namespace Exceptions
{
    public class DisconnectedException : Exception
    {
        public DisconnectedException()
            : base()
        {
        }
    }
}
