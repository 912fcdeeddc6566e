/*
 * Loads the video encoder configuration and its allowed options for the profile chosen by
 * ControllerBase.Load, and exposes them as bindable properties. Save writes the configuration back
 * to the camera. GetDefinitions describes the editable fields as property paths into
 * EncoderConfig, with bounds given either as paths into EncoderConfigOptions or as fixed numbers.
 */
using Connection.Controls.Extensions;
using Connection.Extensions;
using Lib.Processors;
using MediaWSDL.Media;
using System.Collections.Generic;

namespace Connection.Video
{
    public class VideoEncoderController : ControllerBase
    {
        VideoEncoderConfigurationOptions _encoderConfigOptions;
        VideoEncoderConfiguration _encoderConfig;

        public VideoEncoderController(RemoteConnection remoteConnection, RemoteSettings settings, QueueProcessor processor) : base(remoteConnection, settings, processor)
        {
        }

        public override List<SettingsDeffinition> GetDefinitions()
        {

            // The path strings must match the EncoderConfig and EncoderConfigOptions property
            // names below and the member names of the ONVIF types; renaming either breaks them.
            // Frame rate, interval and GOV length bounds come from the H264 options, bitrate is
            // fixed at 100 to 10000, use count at 1 to 5, and resolution is picked from a list.
            return new List<SettingsDeffinition> {
                new SettingsDeffinition("Quality", "EncoderConfig.Quality", "EncoderConfigOptions.QualityRange.Min", "EncoderConfigOptions.QualityRange.Max"),
                new SettingsDeffinition("Frame rate", "EncoderConfig.RateControl.FrameRateLimit", "EncoderConfigOptions.H264.FrameRateRange.Min", "EncoderConfigOptions.H264.FrameRateRange.Max"),
                new SettingsDeffinition("Encoding interval", "EncoderConfig.RateControl.EncodingInterval", "EncoderConfigOptions.H264.EncodingIntervalRange.Min", "EncoderConfigOptions.H264.EncodingIntervalRange.Max"),
                new SettingsDeffinition("Gov length", "EncoderConfig.H264.GovLength", "EncoderConfigOptions.H264.GovLengthRange.Min", "EncoderConfigOptions.H264.GovLengthRange.Max"),
                new SettingsDeffinition("Bitrate", "EncoderConfig.RateControl.BitrateLimit", 100, 10000),
                new SettingsDeffinition("Use count", "EncoderConfig.UseCount", 1, 5),
                new SettingsDeffinition("Resolution", "EncoderConfig.Resolution", "EncoderConfigOptions.H264.ResolutionsAvailable"),
            };
        } 

        protected override void LoadInner()
        {
            // Both calls use the profile's encoder configuration token; a profile without one
            // throws, and Load reports ProblemLoading.
            EncoderConfig = _mediaClient.GetVideoEncoderConfiguration(_profile.VideoEncoderConfiguration.token);
            EncoderConfigOptions = _mediaClient.GetVideoEncoderConfigurationOptions(_profile.VideoEncoderConfiguration.token, _profile.token);
        }

        public override bool Save(int index)
        {
            // The index is ignored; with nothing loaded, nothing is sent and true is still
            // returned.
            if(EncoderConfig != null)
            {
                _mediaClient.SetVideoEncoderConfiguration(EncoderConfig, false);
            }

            return true;
        }

        /// <summary>
        /// Setters raise change notifications so bound views refresh when LoadInner replaces the
        /// values.
        /// </summary>
        public VideoEncoderConfigurationOptions EncoderConfigOptions
        {
            get { return _encoderConfigOptions; }
            set { _encoderConfigOptions = value; NotifyPropertyChanged("EncoderConfigOptions"); }
        }
        public VideoEncoderConfiguration EncoderConfig
        {
            get { return _encoderConfig; }
            set { _encoderConfig = value; NotifyPropertyChanged("EncoderConfig"); }
        }
    }
}
