// Stand-in for an ONVIF IP camera: the state the stand-in keeps and the ONVIF calls change.
using System;
using System.Collections.Generic;

namespace OnvifCamera
{
    public class CameraProfile
    {
        public string Token { get; set; }
        public string Name { get; set; }
        public string SourceConfigToken { get; set; }
        public string SourceToken { get; set; }
        public string EncoderToken { get; set; }
        /* null: the profile has no PTZ */
        public string PtzToken { get; set; }
        /* RTSP path of the profile's stream, e.g. "stream1" */
        public string Path { get; set; }
    }

    public class EncoderConfig
    {
        public string Token { get; set; }
        public string Name { get; set; }
        public int UseCount { get; set; } = 1;
        public string Encoding { get; set; } = "H264";
        public int Width { get; set; } = 1920;
        public int Height { get; set; } = 1080;
        public float Quality { get; set; } = 5;
        public int FrameRateLimit { get; set; } = 25;
        public int EncodingInterval { get; set; } = 1;
        public int BitrateLimit { get; set; } = 4096;
        public int GovLength { get; set; } = 50;
        public string H264Profile { get; set; } = "Main";
        public string SessionTimeout { get; set; } = "PT60S";
    }

    public class EncoderOptions
    {
        public int QualityMin { get; set; } = 1;
        public int QualityMax { get; set; } = 10;
        public List<(int Width, int Height)> Resolutions { get; } = new List<(int, int)> { (1920, 1080), (1280, 720), (640, 360) };
        public int GovLengthMin { get; set; } = 1;
        public int GovLengthMax { get; set; } = 150;
        public int FrameRateMin { get; set; } = 1;
        public int FrameRateMax { get; set; } = 30;
        public int EncodingIntervalMin { get; set; } = 1;
        public int EncodingIntervalMax { get; set; } = 5;
    }

    public class ImagingState
    {
        public string SourceToken { get; set; } = "VideoSource_1";
        public float Brightness { get; set; } = 50;
        public float ColorSaturation { get; set; } = 50;
        public float Contrast { get; set; } = 50;
        public float Sharpness { get; set; } = 50;
        /* every imaging value must lie in [Min, Max] */
        public float Min { get; set; } = 0;
        public float Max { get; set; } = 100;
    }

    public class PtzConfig
    {
        public string Token { get; set; }
        public string Name { get; set; }
        public int UseCount { get; set; } = 1;
        public string NodeToken { get; set; } = "PTZNODE_1";
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(5);
    }

    /// <summary>
    /// Pan and tilt in [-1, 1], zoom in [0, 1]; a continuous move changes them at velocity * FullSpeed per second until its timeout
    /// </summary>
    public class PtzState
    {
        public const double FullSpeed = 0.5;

        double _pan, _tilt, _zoom;
        double _vPan, _vTilt, _vZoom;
        DateTime _since = DateTime.UtcNow;
        TimeSpan _timeout;

        public double Pan { get { lock (this) { return At(DateTime.UtcNow).Pan; } } }
        public double Tilt { get { lock (this) { return At(DateTime.UtcNow).Tilt; } } }
        public double Zoom { get { lock (this) { return At(DateTime.UtcNow).Zoom; } } }

        public bool IsMoving
        {
            get
            {
                lock (this)
                {
                    return (_vPan != 0 || _vTilt != 0 || _vZoom != 0) && DateTime.UtcNow - _since < _timeout;
                }
            }
        }

        /// <summary>
        /// Position is simulated from elapsed time and clamped at the limits, with no hardware
        /// behind it; since Stop is not answered, a move ends only at its timeout or when a new
        /// move with zero velocity replaces it.
        /// </summary>
        public void ContinuousMove(double pan, double tilt, double zoom, TimeSpan timeout)
        {
            lock (this)
            {
                var now = DateTime.UtcNow;
                (_pan, _tilt, _zoom) = At(now);
                (_vPan, _vTilt, _vZoom) = (pan, tilt, zoom);
                _since = now;
                _timeout = timeout;
            }
        }

        private (double Pan, double Tilt, double Zoom) At(DateTime now)
        {
            double t = Math.Min((now - _since).TotalSeconds, _timeout.TotalSeconds) * FullSpeed;
            return (Math.Clamp(_pan + _vPan * t, -1, 1), Math.Clamp(_tilt + _vTilt * t, -1, 1), Math.Clamp(_zoom + _vZoom * t, 0, 1));
        }
    }
}
