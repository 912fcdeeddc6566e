/*
 * Carries an error message string as event arguments, settable after construction.
 */
using System;

namespace Core.Capture
{
    public class VideoWriterErrorArgs : EventArgs
    {
        public VideoWriterErrorArgs( string errorStr)
        {
            ErrorStr = errorStr;
        }

        public string ErrorStr { get; set; }
    }
}
