// Stand-in for an ONVIF IP camera (network video transmitter): SOAP 1.2 over HTTP on 127.0.0.1 answering the ONVIF
// Media (ver10, ver20), Imaging, PTZ and Device operations the program calls, from the state it keeps; optional HTTP Digest authentication;
// a WS-Discovery responder on a UDP port of 127.0.0.1 and an RTSP server whose test pattern comes from ffmpeg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace OnvifCamera
{
    public partial class StandInCamera : IDisposable
    {
        public const string Realm = "StandInCam";

        HttpListener _listener;
        DiscoveryResponder _discovery;
        RtspServer _rtsp;
        readonly HashSet<string> _nonces = new HashSet<string>();
        readonly object _sync = new object();

        public StandInCamera()
        {
            Profiles.Add(new CameraProfile { Token = "Profile_1", Name = "MainStream", SourceConfigToken = "VSC_1", SourceToken = "VideoSource_1", EncoderToken = "VEC_1", PtzToken = "PTZCFG_1", Path = "stream1" });
            Profiles.Add(new CameraProfile { Token = "Profile_2", Name = "SubStream", SourceConfigToken = "VSC_1", SourceToken = "VideoSource_1", EncoderToken = "VEC_2", Path = "stream2" });
            Encoders["VEC_1"] = new EncoderConfig { Token = "VEC_1", Name = "MainEncoder" };
            Encoders["VEC_2"] = new EncoderConfig { Token = "VEC_2", Name = "SubEncoder", Width = 640, Height = 360, BitrateLimit = 512 };
            PtzConfigs["PTZCFG_1"] = new PtzConfig { Token = "PTZCFG_1", Name = "PTZConfig" };
        }

        #region State
        public string Name { get; set; } = "StandInCam";
        public List<CameraProfile> Profiles { get; } = new List<CameraProfile>();
        public Dictionary<string, EncoderConfig> Encoders { get; } = new Dictionary<string, EncoderConfig>();
        public EncoderOptions EncoderOptions { get; } = new EncoderOptions();
        public ImagingState Imaging { get; } = new ImagingState();
        public Dictionary<string, PtzConfig> PtzConfigs { get; } = new Dictionary<string, PtzConfig>();
        public PtzState Ptz { get; } = new PtzState();

        /* when set, every ONVIF call needs HTTP Digest (MD5, qop=auth) with these credentials */
        public string UserName { get; set; }
        public string Password { get; set; }

        public int OnvifPort { get; private set; }
        public int DiscoveryPort { get { return _discovery.Port; } }
        public int RtspPort { get { return _rtsp.Port; } }
        #endregion

        /// <summary>
        /// Starts the ONVIF, WS-Discovery and RTSP servers; a port of 0 takes a free one
        /// </summary>
        public StandInCamera Start(int onvifPort = 0, int discoveryPort = 0, int rtspPort = 0)
        {
            /* HttpListener cannot take port 0: a free port is probed, and probed again if it was taken meanwhile */
            for (int attempt = 1; ; attempt++)
            {
                OnvifPort = onvifPort != 0 ? onvifPort : FreeTcpPort();
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:" + OnvifPort + "/");
                try
                {
                    _listener.Start();
                    break;
                }
                catch (HttpListenerException) when (onvifPort == 0 && attempt < 5)
                {
                    _listener.Close();
                }
            }
            _rtsp = new RtspServer(path => Profiles.Any(p => p.Path == path), rtspPort);
            _discovery = new DiscoveryResponder(this, discoveryPort);
            Task.Run(Serve);
            return this;
        }

        public void Dispose()
        {
            _listener?.Close();
            _discovery?.Dispose();
            _rtsp?.Dispose();
        }

        private static int FreeTcpPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        #region HTTP
        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // Only HTTP Digest in the Authorization header is accepted. A request carrying
                // just a WS-Security UsernameToken, or an unauthenticated GetSystemDateAndTime
                // that ONVIF devices must answer, still gets this 401 once UserName is set.
                if (UserName != null && !IsAuthorized(context.Request))
                {
                    response.StatusCode = 401;
                    // The 401 carries no SOAP body, only the challenge header, and each challenge
                    // adds a nonce that stays valid for the life of the camera.
                    response.AddHeader("WWW-Authenticate", "Digest realm=\"" + Realm + "\", qop=\"auth\", nonce=\"" + NewNonce() + "\", algorithm=MD5");
                    response.Close();
                    return;
                }

                string reply;
                try
                {
                    reply = Envelope(Dispatch(XDocument.Parse(body)));
                    response.StatusCode = 200;
                }
                catch (SoapFault fault)
                {
                    reply = Envelope(fault.ToXml());
                    response.StatusCode = 500;
                }
                catch (Exception e) when (e is XmlException || e is FormatException || e is OverflowException)
                {
                    reply = Envelope(new SoapFault("InvalidArgVal", "InvalidArgs", e.Message).ToXml());
                    response.StatusCode = 500;
                }

                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                response.ContentType = "application/soap+xml; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        private string NewNonce()
        {
            string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (_nonces)
            {
                _nonces.Add(nonce);
            }
            return nonce;
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(header.Substring(7), "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))"))
            {
                fields[m.Groups[1].Value.ToLowerInvariant()] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            }

            if (!fields.TryGetValue("username", out string user) || user != UserName || !fields.TryGetValue("nonce", out string nonce)
                || !fields.TryGetValue("uri", out string uri) || !fields.TryGetValue("response", out string answer))
            {
                return false;
            }
            lock (_nonces)
            {
                if (!_nonces.Contains(nonce))
                {
                    return false;
                }
            }

            string ha1 = Md5(UserName + ":" + Realm + ":" + Password);
            string ha2 = Md5(request.HttpMethod + ":" + uri);
            string expected = fields.TryGetValue("qop", out string qop)
                ? Md5(ha1 + ":" + nonce + ":" + fields.GetValueOrDefault("nc") + ":" + fields.GetValueOrDefault("cnonce") + ":" + qop + ":" + ha2)
                : Md5(ha1 + ":" + nonce + ":" + ha2);
            return expected == answer.ToLowerInvariant();
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
        #endregion
    }
}
