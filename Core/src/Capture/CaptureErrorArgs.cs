/*
 * Carries an exception as event arguments; VideoCapture raises it when the camera reports an
 * error.
 */
using System;

namespace Core.Capture
{
    public class CaptureErrorArgs : EventArgs
    {

        public CaptureErrorArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; set; }
    }
}
