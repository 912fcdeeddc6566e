using System;
using Connection.Stream;
using System.ServiceModel.Channels;
using System.ServiceModel;
using MediaWSDL.Media;
using Media2WSDL.Media2;
using Lib.Processors;
using Connection.Extensions;
using DevicemgmtWSDL.Devicemgmt;
using System.Net;
using System.Security.Principal;
using System.Text;

namespace Connection
{
    public class RemoteConnection
    {
        MediaClient _mediaClient;
        Media2Client _media2Client;
        RemoteSettings _settings;
        QueueProcessor _queueProcessor;

        public ProfileController ProfileControl { get; set; }

        public Capabilities Capabilities { get; set; }

        public RemoteConnection(RemoteSettings remoteSettings, QueueProcessor queueProcessor)
        {
            _settings = remoteSettings;
            _queueProcessor = queueProcessor;
            ProfileControl = new ProfileController(queueProcessor, this);
        }

        public string GetOnvifAddress(string ip, string onvifPort)
        {
            return "http://" + ip + ":" + onvifPort;
        }

        private static bool IsValidDomainName(string name)
        {
            // True for IPv4, IPv6 or DNS-style names; empty strings and text with spaces come back
            // as Unknown.
            return !(Uri.CheckHostName(name) == UriHostNameType.Unknown);
        }

        public MediaClient GetMediaClient()
        {
            // Built once; later changes to host, port or credentials in settings don't reach the
            // cached client.
            if (_mediaClient == null)
            {

                var encoding = new TextMessageEncodingBindingElement();
                encoding.MessageVersion = MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, AddressingVersion.None);
                var httpTransport = new HttpTransportBindingElement();
                httpTransport.AuthenticationScheme = AuthenticationSchemes.Digest;

                var customBinding = new CustomBinding(encoding, httpTransport);
                var address = new EndpointAddress(GetOnvifAddress(_settings.Ip.Value, _settings.OnvifPort.Value));
                _mediaClient = new MediaClient(customBinding, address);
                // The credentials go both into the user name credential and into the HTTP Digest
                // credential; VideoSourceController copies the user name pair for its own digest
                // login.
                _mediaClient.ClientCredentials.UserName.UserName = _settings.UserName.Value;
                _mediaClient.ClientCredentials.UserName.Password = _settings.Password.Value;
                _mediaClient.ClientCredentials.HttpDigest.ClientCredential.UserName = _settings.UserName.Value;
                _mediaClient.ClientCredentials.HttpDigest.ClientCredential.Password = _settings.Password.Value;


            }
            return _mediaClient;
        }


        public Media2Client GetMedia2Client()
        {

            if(_media2Client == null)
            {
                var encoding = new TextMessageEncodingBindingElement();

                var httpTransport = new HttpTransportBindingElement();
                httpTransport.AuthenticationScheme = AuthenticationSchemes.Digest;


                // MessageVersion.Soap12 is SOAP 1.2 with WS-Addressing 1.0, unlike the
                // addressing-free version used for the Media client.
                var customBinding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8), httpTransport);

                var address = new EndpointAddress(GetOnvifAddress(_settings.Ip.Value, _settings.OnvifPort.Value));


                var deviceClient = new DevicemgmtWSDL.Devicemgmt.DeviceClient(customBinding, address);
                deviceClient.ClientCredentials.HttpDigest.ClientCredential.UserName = _settings.UserName.Value;
                deviceClient.ClientCredentials.HttpDigest.ClientCredential.Password = _settings.Password.Value;

                CapabilityCategory[] categories = new CapabilityCategory[1];

                // Runs before anything is cached, so if this or the probe call below throws,
                // _media2Client stays null and the next call repeats both.
                Capabilities caps = deviceClient.GetCapabilities(categories);
                deviceClient.Close();
               
               
                var probeClient = new Media2Client(customBinding, address);

                probeClient.ClientCredentials.HttpDigest.ClientCredential.UserName = _settings.UserName.Value;
                probeClient.ClientCredentials.HttpDigest.ClientCredential.Password = _settings.Password.Value;

              
                var profiles = probeClient.GetProfiles(null, null);
                probeClient.Close();


                // The cached client is a new instance on the same binding and address, separate
                // from the closed probe client.
                _media2Client = new Media2Client(customBinding, address);


                _media2Client.ClientCredentials.UserName.UserName = _settings.UserName.Value;
                _media2Client.ClientCredentials.UserName.Password = _settings.Password.Value;
                _media2Client.ClientCredentials.HttpDigest.ClientCredential.UserName = _settings.UserName.Value;
                _media2Client.ClientCredentials.HttpDigest.ClientCredential.Password = _settings.Password.Value;

            }
            return _media2Client;
            
        }

        public string LoadRtsp()
        {
            string rtsp = null;
            // Runs before either branch, so the default Ip "No Ip", which contains a space, throws
            // here.
            if (!IsValidDomainName(_settings.Ip.Value))
            {
                throw new Exception("Invalid IP or Domain name");
            }

            if (_settings.Ip.Value != null && _settings.Ip.Value != string.Empty 
                && _settings.RtspPort.Value != null && _settings.RtspPort.Value != string.Empty)
            {
                rtsp = "rtsp://" + _settings.UserName.Value + ":" + _settings.Password.Value + "@" + _settings.Ip.Value + ":" + _settings.RtspPort.Value;
            }
            else
            {
                // Without a stored RTSP port, the URL is asked from the camera over ONVIF.
                if (_settings.OnvifPort.Value != null)
                {
                    string onvifAddress = GetOnvifAddress(_settings.Ip.Value, _settings.OnvifPort.Value);

                    MediaClient client = GetMediaClient();
                    Profile[] profiles = client.GetProfiles();
                   
                    var streamConf = new StreamSetup();
                    streamConf.Transport = new Transport();
                    
                    // ProfileIdx indexes the profile array directly; an index outside it throws.
                    rtsp = client.GetStreamUri(streamConf, profiles[_settings.ProfileIdx.Value].token).Uri;
                    // Storing the port makes a later LoadRtsp take the first branch without
                    // querying the camera.
                    _settings.RtspPort.Value = Extractors.PortWithParameters(rtsp);
                }
            }

            
            return rtsp;
        }

        public static string GetStreamUri(Profile profile, MediaClient mediaClient, Stream.Stream streamConf)
        {
            // Unlike LoadRtsp, the caller supplies the stream setup and the profile.
            var uri = mediaClient.GetStreamUri(streamConf.StreamSettings, profile.token);
            return uri.Uri;
        }

        

        public void SetActiveProfile(int index)
        {
            _settings.ProfileIdx.Value = index;
            // Saved before the camera is queried, so the new index stays saved even if a call
            // below throws.
            _settings.ProfileIdx.Save();

            MediaClient client = GetMediaClient();
            Profile[] profiles = client.GetProfiles();

            var streamConf = new StreamSetup();
            streamConf.Transport = new Transport();
            var profileUrl = Extractors.PortWithParameters(client.GetStreamUri(streamConf, profiles[_settings.ProfileIdx.Value].token).Uri);
            var parameters = Extractors.GetParameters(profileUrl);
            var tmpBeforeHostAndPort = Extractors.AddParamsToRTSP(_settings.RtspPort.Value, parameters);
            // The RTSP port value is changed in memory only; unlike ProfileIdx it isn't saved
            // here.
            _settings.RtspPort.Value = tmpBeforeHostAndPort;

        }
    }
}
