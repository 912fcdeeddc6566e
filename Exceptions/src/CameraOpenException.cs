/*
 * Parameterless exception type deriving directly from Exception, adding no data.
 */
using System;

namespace Exceptions
{
    public class CameraOpenException : Exception
    {
        public CameraOpenException() : base() { }
    }
}
