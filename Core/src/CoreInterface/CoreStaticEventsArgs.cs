/*
 * Event argument types raised by CoreStatic: loading state, an engine added or removed, and the
 * newly selected engine.
 */
using Core.Processes;

namespace Core.CoreInterface
{
    public class EnginesReadyArgs
    {
        public bool IsLoading { get; set; }
    }

    public class EngineCollectionChnagedArgs
    {
        public bool IsAdd { get; private set; }
        public ProcessingEngine Engine { get; set; }
        public EngineCollectionChnagedArgs(ProcessingEngine engine, bool isAdd)
        {
            IsAdd = isAdd;
            Engine = engine;
        }
    }

    public class SelectedProcessingEngEventArgs
    {
        public ProcessingEngine SelectedProcessingEngine { get; set; }
        /// <summary>
        /// Returns null when the selection was cleared, so handlers can test the id directly.
        /// </summary>
        public string GetDeviceId()
        {
            if (SelectedProcessingEngine != null)
            {
                return SelectedProcessingEngine.DeviceId;
            }
            return null;
        }
    }
}
