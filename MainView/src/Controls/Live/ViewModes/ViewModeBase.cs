/*
 * Base for live view modes: the public Async methods queue a job on the shared UIStatic processor,
 * and the matching protected virtual method runs later when that processor takes the job.
 * Subclasses override SetDevice, Create and Release; the base versions do nothing and return true.
 */
using Core.CoreInterface;
using Lib.Processors;
using MainView.Controls.FrameHostControl;
using MainView.Controls.VideoDisplay;
using MainView.Helper;
using System;

namespace MainView.Controls.Live.ViewModes
{
    public class ViewModeBase
    {
        QueueProcessor _processor;
        
        public ViewModeBase()
        {
            _processor = UIStatic.Processor;
        }
        protected virtual bool SetDevice(string deviceId) {
            return true;
        }
        protected virtual bool Create(String deviceId)
        {
            return true;
        }
        protected virtual bool Release(String deviceId) {
            return true;
        }

        public void SetDeviceAsync(String deviceId)
        {
           _processor.AddJob<String>(new JobItem<String>(SetDevice, deviceId));
        }
        public void CreateAsync(String deviceId)
        {
            _processor.AddJob<String>(new JobItem<String>(Create, deviceId));
        }
        public void ReleaseAsync(String deviceId)
        {
            _processor.AddJob<String>(new JobItem<String>(Release, deviceId));
        }
    }
}
