/*
 * Wraps an ONVIF StreamSetup with its Transport created up front, raising a change notification
 * when the setup is replaced.
 */
using Lib.SystemComponentModel;
using MediaWSDL.Media;

namespace Connection.Stream
{
    public class Stream : InotifyBase
    {
        StreamSetup _streamSettings;
        public Stream()
        {
            StreamSettings = new StreamSetup();
            StreamSettings.Transport = new Transport();

        }
        public StreamSetup StreamSettings
        {
            get { return _streamSettings; }
            set { _streamSettings = value; NotifyPropertyChanged("StreamSettings"); }
        }
    }
}
