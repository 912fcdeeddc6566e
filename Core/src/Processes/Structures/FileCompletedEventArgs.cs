/*
 * Carries the time a video file was closed and that file's id; VideoSaveProcess raises it and
 * ProcessingCore uses it to trim the memory buffer.
 */
namespace Core.Processes.Structures
{
    using System;

    public class FileCompletedEventArgs : EventArgs
    {
        public FileCompletedEventArgs(DateTime closedFileDate, long fileId)
        {
            ClosedFileDate = closedFileDate;
            FileID = fileId;
        }

        public DateTime ClosedFileDate { get; set; }
        public long FileID { get; set; }
    }
}
