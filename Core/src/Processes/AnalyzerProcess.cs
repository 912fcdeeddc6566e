/*
 * Runs difference analysis on frames taken from the camera buffer and raises ImageAnalisysReady
 * for every frame it processes, whether or not that frame was analysed. The buffer's
 * ItemAddedEvent wakes the worker through _nextSourceItem, and ProcessItem then handles each item.
 * Analysis is throttled by a flag. After one frame is analysed the flag is cleared and the
 * EventScheduler is restarted, and only the scheduler's ElapsedEvent sets the flag again. Frames
 * arriving in between pass through without a new Result. The scheduler callback and the worker
 * share the flag under _lockObj.
 */
namespace Core.Processes
{
    using Core.Analysis;
    using Lib.Buffers;
    using System;
    using Lib.Processes;
    using Logger;

    /// <summary>
    /// AnalyzerProcess class.
    /// </summary>
    public class AnalyzerProcess : Lib.Processes.ProcessingBaseExt
    {
        private Lib.Buffers.ItemBuffer _cameraBuffer;
        private EngineSettings _settings;
        public Core.Analysis.DiffAnalyzer _analyzer;
        public event EventHandler<Core.Capture.CaptureItem> ImageAnalisysReady;
        private EventScheduler _scheduler;
        /// <summary>
        /// True while the next frame may be analysed; it starts true so the first frame after
        /// construction is analysed.
        /// </summary>
        private volatile bool _isAnalysisActive;
        private object _lockObj = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyzerProcess"/> class.
        /// </summary>
        /// <param name="cameraBuffer">The camera buffer.</param>
        /// <param name="setting">The settings.</param>
        public AnalyzerProcess(Lib.Buffers.ItemBuffer cameraBuffer, EngineSettings setting)
            : base(cameraBuffer, true)
        {
            this._settings = setting;
            _analyzer = new DiffAnalyzer();
            _name = "ANALYZERPROCESS";
            this._cameraBuffer = cameraBuffer;
            this._cameraBuffer.ItemAddedEvent += this.ImageAddedToBuffer;
            _scheduler = new EventScheduler(0.2, true);
            _scheduler.ElapsedEvent += OnCheckElapsed;
            _isAnalysisActive = true;
        }

        private void OnCheckElapsed(object sender, EventArgs e)
        {
            lock (_lockObj)
            {
                this._isAnalysisActive = true;
            }
        }

        ~AnalyzerProcess()
        {
            this._cameraBuffer.ItemAddedEvent -= this.ImageAddedToBuffer;
        }

        private void ImageAddedToBuffer(object sender, ItemAddedArgs e)
        {
            // Wakes the worker that waits on _nextSourceItem, so each added camera frame leads to
            // a ProcessItem call.
            this._nextSourceItem.Set();
        }

        protected override void ProcessItem(Lib.Buffers.Item item)
        {
            var captureItem = item as Core.Capture.CaptureItem;

            // The lock is held across the analysis, so the scheduler callback cannot re-enable
            // analysis until this frame has cleared the flag and restarted the scheduler.
            lock (_lockObj)
            {
                if (_isAnalysisActive)
                {
                    captureItem.Result = this._analyzer.Analyze(captureItem.Image, _settings);

                    if (captureItem.Result.IsErrorWhileAnalysis)
                    {
                        // An analysis error leaves ProcessItem before the flag is cleared, so the
                        // next frame is analysed again and this frame is never raised.
                        throw new Exception("Low level image Analiys Error!");
                    }

                    _isAnalysisActive = false;
                    _scheduler.ReStart();
                }
            }

            // Raised outside the lock for every frame, including those skipped by the throttle, so
            // subscribers must check Result before using it.
            ImageAnalisysReady(this, captureItem);
        }

        protected override void OnException(Exception e)
        {
            Logging.Log(e);
        }
    }
}
