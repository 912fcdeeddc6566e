/*
 * Buffered worker woken by the camera buffer. Every item added there calls Set on the inherited
 * _nextSourceItem, and each item this worker processes triggers a statistics query on the
 * DataStorage from midnight today until now. Exceptions are logged.
 */
using System;
using Core.Recording;
using Lib.Buffers;
using Lib.Processes;
using Logger;

namespace Core.Processes
{
    internal class TaggingProcess : ProcessingBaseExt
    {
        ItemBuffer _cameraBuffer;
        EngineSettings _settings;
        DataStorage _dataStorage;

        public TaggingProcess(ItemBuffer cameraBuffer, DataStorage dataStorage, EngineSettings settings) : base(10, false)
        {
            _name = "TAGPROCESS";
            _cameraBuffer = cameraBuffer;
            _cameraBuffer.ItemAddedEvent += ImageAddedToBuffer;
            _dataStorage = dataStorage;
            _settings = settings;
        }

        ~TaggingProcess()
        {
            _cameraBuffer.ItemAddedEvent -= ImageAddedToBuffer;
        }

        void ImageAddedToBuffer(object sender, ItemAddedArgs e)
        {
            _nextSourceItem.Set();
        }

        protected override void ProcessItem(Item item)
        {
            // The item's content is not read; only the query window matters.
            _dataStorage.GetHistoryStatistics(DateTime.Today, DateTime.Now);
        }

        protected override void OnException(Exception e)
        {
            Logging.Log(e);
        }
    }
}
