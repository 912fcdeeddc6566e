/*
 * Assembles one device's engine: a single ProcessingCore built from the settings is shared by Live
 * and History.
 */
using Core.ImagingCore;

namespace Core.Processes
{
    public class ProcessingEngine
    {
        public ImagingCore.History History { get; set; }
        public Live Live { get; set; }
        public EngineSettings Settings { get; set; } 
        public string DeviceId { get => this.Settings.DeviceId.Value; }
        /// <summary>
        /// Reads through Live, so it works only after the constructor has created Live.
        /// </summary>
        public string DeviceName { get => Live.RemoteSettings.DeviceName.Value; }
        public bool IsInStandby { get; private set; }
        public ProcessingEngine(EngineSettings engineSettings,bool isLoadData)
        {
            Settings = engineSettings;
            _processingCore = new ProcessingCore(Settings);

            Live = new Live(_processingCore, engineSettings);
            History = new History(_processingCore);
            if (isLoadData)
            {
                // Stored settings may hold an old capture status, so it is reset to NotConnected
                // after loading; otherwise Live.StartAsync would refuse to start.
                Settings.Load();
                Settings.CaptureStatus.Value = Processes.Structures.eCaptureStatus.NotConnected;
                Live.RemoteSettings.Load();
            }
            IsInStandby = true;
        }

        ProcessingCore _processingCore;

        public void Release()
        {
            _processingCore.Release();
        }
    }
}
