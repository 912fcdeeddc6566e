/*
 * Wraps a single error message string as event arguments for EventHandler subscribers.
 */
using System;

namespace Core.Capture
{
    public class AnalyzerErrorArgs : EventArgs
    {
        public AnalyzerErrorArgs( string errorStr)
        {
            ErrorStr = errorStr;
        }

        public string ErrorStr { get; set; }
    }



}
