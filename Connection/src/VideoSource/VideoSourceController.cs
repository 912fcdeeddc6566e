/*
 * Reads and writes the imaging settings of the video source behind the selected profile through
 * the ONVIF Imaging service. LoadInner builds an imaging client on the Media client's address and
 * credentials, then fetches the current settings and their allowed ranges. Save sends edited
 * ImgSettings back. Brightness, saturation, contrast and sharpness are exposed for editing. Two
 * prebuilt relative focus moves, +0.1 and -0.1, are sent by the Move calls.
 */
using Connection.Controls.Extensions;
using Connection.Extensions;
using ImagingWSDL.Imaging;
using Lib.Processors;
using MediaWSDL.Media;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Connection.VideoSource
{
    public class VideoSourceController : ControllerBase
    {
        ImagingPortClient _imgClient;
        ImagingOptions20 _imgOptions;
        ImagingSettings20 _imgSettings;

        /// <summary>
        /// Built once and reused on every move; the constructor sets the distances.
        /// </summary>
        FocusMove _focusMoveIn = new FocusMove();
        RelativeFocus _relativeFocusIn = new RelativeFocus();

        FocusMove _focusMoveOut = new FocusMove();
        RelativeFocus _relativeFocusOut = new RelativeFocus();

        public VideoSourceController(RemoteConnection remoteConnection, RemoteSettings settings, QueueProcessor processor) : base(remoteConnection, settings, processor)
        {
            _relativeFocusIn.Distance = 0.1f;
            _focusMoveIn.Relative = _relativeFocusIn;

            _relativeFocusOut.Distance = -0.1f;
            _focusMoveOut.Relative = _relativeFocusOut;
        }
        public override List<SettingsDeffinition> GetDefinitions()
        {

            return new List<SettingsDeffinition> {
                new SettingsDeffinition("Brightness", "ImgSettings.Brightness", "ImgOptions.Brightness.Min", "ImgOptions.Brightness.Max"),
                new SettingsDeffinition("Color saturation", "ImgSettings.ColorSaturation", "ImgOptions.ColorSaturation.Min", "ImgOptions.ColorSaturation.Max"),
                new SettingsDeffinition("Contrast", "ImgSettings.Contrast", "ImgOptions.Contrast.Min", "ImgOptions.Contrast.Max"),
                new SettingsDeffinition("Sharpness", "ImgSettings.Sharpness", "ImgOptions.Sharpness.Min", "ImgOptions.Sharpness.Max"),
            };
        }

        protected override void LoadInner()
        {
            // Reuses the Media client's endpoint address, which has no path, so imaging requests
            // go to the same URL. A fresh client is made on each load.
            _imgClient = new ImagingPortClient(GetBinding(), _mediaClient.Endpoint.Address);
            // The user name pair copied here holds the same values RemoteConnection set as the
            // digest credential.
            _imgClient.ClientCredentials.HttpDigest.ClientCredential.UserName = _mediaClient.ClientCredentials.UserName.UserName;
            _imgClient.ClientCredentials.HttpDigest.ClientCredential.Password = _mediaClient.ClientCredentials.UserName.Password;

            // Keyed by the video source token, not the profile token.
            ImgSettings = _imgClient.GetImagingSettings(_profile.VideoSourceConfiguration.SourceToken);
            ImgOptions = _imgClient.GetOptions(_profile.VideoSourceConfiguration.SourceToken);
        }

        public override bool Save(int index)
        {
            try
            {
                // ImgSettings is set only after _imgClient in LoadInner, so whenever settings are
                // present the client exists.
                if (ImgSettings != null)
                {
                    _imgClient.SetImagingSettings(_profile.VideoSourceConfiguration.SourceToken, ImgSettings, true);
                }
            }
            catch(Exception)
            {
                // Every failure, whatever its cause, is rethrown with this single message, and the
                // original exception is not attached.
                throw new Exception("Imaging setting changes are prohibited by the camera");
            }

            return true;
        }

       /// <summary>
       /// Sends the +0.1 relative focus move to the video source; it needs a completed Load for
       /// both the client and the profile.
       /// </summary>
       void MoveIrisIn()
        {

            _imgClient.Move(_profile.VideoSourceConfiguration.SourceToken, _focusMoveIn);
        }

        /// <summary>
        /// Sends the -0.1 relative focus move, with the same need for a completed Load.
        /// </summary>
        void MoveIrisOut()
        {
            _imgClient.Move(_profile.VideoSourceConfiguration.SourceToken, _focusMoveOut);
        }       

        public ImagingOptions20 ImgOptions
        {
            get { return _imgOptions; }
            set { _imgOptions = value; NotifyPropertyChanged("ImgOptions"); }
        }
        public ImagingSettings20 ImgSettings
        {
            get { return _imgSettings; }
            set { _imgSettings = value; NotifyPropertyChanged("ImgSettings"); }
        }
    }
}
