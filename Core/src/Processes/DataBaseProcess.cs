/*
 * Writes analysed capture items and tag updates to the history store from its own processing
 * queue. ProcessItem dispatches on the item type. A CaptureItem has its storage created if needed
 * and a history row inserted before CaptureItemSavedToDbEvent is raised. An UpdateTagDbItem
 * updates the tag info of the entry with its capture time and then raises DbEntryUpdatedEvent.
 * Items of any other type are ignored.
 */
namespace Core.Processes
{
    using Core.Recording;
    using Lib.Buffers;
    using Lib.Processes;
    using DataBase.Structures;
    using Logger;
    using System;
    using Core.Capture;

    /// <summary>
    /// DataBaseProcess Class
    /// </summary>
    public class DataBaseProcess : Lib.Processes.ProcessingBaseExt
    {
        Core.Recording.DataStorage _dataStorage;
        public event EventHandler<CaptureItem> CaptureItemSavedToDbEvent;
        public event EventHandler<DateTime> DbEntryUpdatedEvent;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataBaseProcess"/> class.
        /// </summary>
        /// <param name="dataStorage">The data storage.</param>
        /// <param name="size">The buffer size.</param>
        public DataBaseProcess(DataStorage dataStorage, int size)
            : base(size, true)
        {
            _dataStorage = dataStorage;
            _name = "DBPROCESS";
        }

        protected override void Init()
        {
        }

        protected override void ProcessItem(Item item)
        {
            if (item is CaptureItem)
            {
                CaptureItem captureItem = item as CaptureItem;

                // Storage for the item's folder must exist before the row is inserted; the folder
                // comes from the video save step, so SaveResult must already be set.
                _dataStorage.CreateStorageIfNotExists(captureItem.SaveResult.FolderPath);
                _dataStorage.InsertIntoHistoryTable(captureItem);

                CaptureItemSavedToDbEvent(this, captureItem);
            }
            else if (item is Core.Processes.Structures.UpdateTagDbItem)
            {
                var tagItem = item as Core.Processes.Structures.UpdateTagDbItem;

                // The entry is located by capture time, and the third argument is always passed as
                // an empty string here.
                _dataStorage.UpdateTagInfo(tagItem.CaptureDateTime, tagItem.Contours, string.Empty, tagItem.Tagger);
                DbEntryUpdatedEvent?.Invoke(this, tagItem.CaptureDateTime);
            }
        }

        protected override void OnException(Exception e)
        {
            Logging.Log(e);
        }
    }
}
