/*
 * Carries one load report: the caller's id (null from ControllerBase), the new status and any
 * failure.
 */
using Connection.Extensions;
using System;


namespace Connection.Structures
{
    public class LoadEventArgs
    {
        public LoadEventArgs(string id, eLoadStatus loadStatus, Exception error)
        {
            Id = id;
            Error = error;
            LoadStatus = loadStatus;
        }
        public string Id { get; set; }
        public Exception Error { get; set; }
        public eLoadStatus LoadStatus { get; set; }


    }
}
