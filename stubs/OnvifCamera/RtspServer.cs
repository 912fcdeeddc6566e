// Stand-in for an ONVIF IP camera: its RTSP server. Debian's ffmpeg encodes a test pattern (MPEG-4) to RTP on a
// local UDP port (ffmpeg ends once that port closes, so it never outlives the stand-in). This server answers
// OPTIONS/DESCRIBE/SETUP/PLAY/TEARDOWN on 127.0.0.1 for the profiles' paths, without authentication, and relays
// the RTP packets to each playing client interleaved on its RTSP connection.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OnvifCamera
{
    public class RtspServer : IDisposable
    {
        readonly Func<string, bool> _pathExists;
        readonly TcpListener _listener;
        readonly List<Stream> _playing = new List<Stream>();
        readonly object _sync = new object();
        readonly string _sdpFile = Path.Combine(Path.GetTempPath(), "onvifcamera-" + Guid.NewGuid() + ".sdp");
        UdpClient _rtp;
        UdpClient _rtcp;
        Process _ffmpeg;
        string _sdp;
        bool _disposed;

        public RtspServer(Func<string, bool> pathExists, int port)
        {
            _pathExists = pathExists;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
            Task.Run(Accept);
        }

        public int Port { get; }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _listener.Stop();
                StopSource();
            }
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        #region Test pattern source
        /// <summary>
        /// Starts ffmpeg (once) and returns the SDP of its RTP stream
        /// </summary>
        private string EnsureSource()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(RtspServer));
                }
                if (_ffmpeg != null && !_ffmpeg.HasExited)
                {
                    return _sdp;
                }
                StopSource();

                _rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                // This socket only gives ffmpeg an RTCP port. Nothing reads it, so clients never
                // get sender reports on channel 1, as they would from a real camera.
                _rtcp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                int rtpPort = ((IPEndPoint)_rtp.Client.LocalEndPoint).Port, rtcpPort = ((IPEndPoint)_rtcp.Client.LocalEndPoint).Port;
                var start = new ProcessStartInfo("ffmpeg") { UseShellExecute = false, RedirectStandardError = true };
                foreach (string arg in new[] { "-nostdin", "-hide_banner", "-loglevel", "error", "-re", "-f", "lavfi", "-i", "testsrc=size=640x360:rate=15",
                    "-c:v", "mpeg4", "-g", "15", "-q:v", "6", "-f", "rtp", "-sdp_file", _sdpFile, "rtp://127.0.0.1:" + rtpPort + "?rtcpport=" + rtcpPort + "&connect=1" })
                {
                    start.ArgumentList.Add(arg);
                }
                _ffmpeg = Process.Start(start);
                _ffmpeg.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine("ffmpeg: " + e.Data); };
                _ffmpeg.BeginErrorReadLine();

                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (!File.Exists(_sdpFile) || !File.ReadAllText(_sdpFile).Contains("a=rtpmap"))
                {
                    if (DateTime.UtcNow > deadline || _ffmpeg.HasExited)
                    {
                        throw new IOException("ffmpeg did not start the test pattern");
                    }
                    Thread.Sleep(50);
                }

                var lines = File.ReadAllLines(_sdpFile).Where(l => l.Length > 0).Select(l =>
                    l.StartsWith("c=") ? "c=IN IP4 0.0.0.0" : l.StartsWith("m=video") ? "m=video 0 RTP/AVP " + l.Split(' ').Last() + "\r\na=control:trackID=0" : l);
                _sdp = string.Join("\r\n", lines) + "\r\n";
                var rtp = _rtp;
                new Thread(() => Relay(rtp)) { IsBackground = true, Name = "RTP relay" }.Start();
                return _sdp;
            }
        }

        private void StopSource()
        {
            try
            {
                if (_ffmpeg != null && !_ffmpeg.HasExited)
                {
                    _ffmpeg.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
            _ffmpeg = null;
            _rtp?.Dispose();
            _rtp = null;
            _rtcp?.Dispose();
            _rtcp = null;
            File.Delete(_sdpFile);
        }

        /// <summary>
        /// Sends each RTP packet from ffmpeg to every playing client as an interleaved frame on channel 0
        /// </summary>
        private void Relay(UdpClient rtp)
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] packet;
                try
                {
                    packet = rtp.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }

                var frame = new byte[packet.Length + 4];
                frame[0] = (byte)'$';
                frame[2] = (byte)(packet.Length >> 8);
                frame[3] = (byte)packet.Length;
                Buffer.BlockCopy(packet, 0, frame, 4, packet.Length);
                Stream[] clients;
                lock (_playing)
                {
                    clients = _playing.ToArray();
                }
                foreach (var client in clients)
                {
                    try
                    {
                        lock (client)
                        {
                            client.Write(frame, 0, frame.Length);
                        }
                    }
                    catch (Exception)
                    {
                        lock (_playing)
                        {
                            _playing.Remove(client);
                        }
                    }
                }
            }
        }
        #endregion

        #region RTSP
        private void Serve(TcpClient tcp)
        {
            var stream = tcp.GetStream();
            string session = Guid.NewGuid().ToString("N").Substring(0, 16);
            try
            {
                while (true)
                {
                    var request = ReadRequest(stream);
                    if (request == null)
                    {
                        break;
                    }
                    string[] first = request[""].Split(' ');
                    string method = first[0], url = first.Length > 1 ? first[1] : "";
                    string path = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath.Trim('/') : "";
                    var headers = new StringBuilder();
                    string body = "";
                    string status = "200 OK";

                    switch (method)
                    {
                        case "OPTIONS":
                            headers.Append("Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER\r\n");
                            break;
                        case "DESCRIBE":
                            if (!_pathExists(path))
                            {
                                status = "404 Not Found";
                                break;
                            }
                            // Every existing path, main or sub stream, gets the same single
                            // test-pattern stream and SDP. The encoder settings StandInCamera
                            // keeps never change the video served here.
                            body = EnsureSource();
                            headers.Append("Content-Base: " + url.TrimEnd('/') + "/\r\nContent-Type: application/sdp\r\n");
                            break;
                        case "SETUP":
                            string transport = request.GetValueOrDefault("transport", "");
                            // Only RTP over the RTSP connection is offered. A SETUP asking for
                            // plain UDP gets 461, and the reply always fixes channels 0-1,
                            // whatever channels the client asked for.
                            if (!transport.Contains("TCP") && !transport.Contains("interleaved"))
                            {
                                status = "461 Unsupported Transport";
                                break;
                            }
                            // The announced 60-second timeout is never enforced. A connection
                            // plays until it closes or sends TEARDOWN, with or without keep-alive
                            // requests.
                            headers.Append("Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: " + session + ";timeout=60\r\n");
                            break;
                        // The Session header is never checked, and PLAY is honoured even without a
                        // prior SETUP. A real server answers such requests with an error.
                        case "PLAY":
                            headers.Append("Session: " + session + "\r\nRange: npt=0.000-\r\n");
                            break;
                        case "GET_PARAMETER":
                        case "SET_PARAMETER":
                            headers.Append("Session: " + session + "\r\n");
                            break;
                        case "TEARDOWN":
                            lock (_playing)
                            {
                                _playing.Remove(stream);
                            }
                            break;
                        default:
                            status = "501 Not Implemented";
                            break;
                    }

                    byte[] content = Encoding.ASCII.GetBytes(body);
                    byte[] reply = Encoding.ASCII.GetBytes("RTSP/1.0 " + status + "\r\nCSeq: " + request.GetValueOrDefault("cseq", "0") + "\r\n" + headers
                        + (content.Length > 0 ? "Content-Length: " + content.Length + "\r\n" : "") + "\r\n" + body);
                    lock (stream)
                    {
                        stream.Write(reply, 0, reply.Length);
                    }
                    if (method == "PLAY")
                    {
                        lock (_playing)
                        {
                            _playing.Add(stream);
                        }
                    }
                    if (method == "TEARDOWN")
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (_playing)
            {
                _playing.Remove(stream);
            }
            tcp.Close();
        }

        /// <summary>
        /// Reads the next request (request line under key "", headers under lower-case names), skipping interleaved
        /// frames the client sends (RTCP); null at the end of the connection
        /// </summary>
        private static Dictionary<string, string> ReadRequest(Stream stream)
        {
            var request = new Dictionary<string, string>();
            while (true)
            {
                string line = ReadLine(stream);
                if (line == null)
                {
                    return null;
                }
                if (line.Length == 0)
                {
                    if (request.Count == 0)
                    {
                        continue;
                    }
                    break;
                }
                if (request.Count == 0)
                {
                    request[""] = line;
                }
                else if (line.Contains(':'))
                {
                    request[line.Substring(0, line.IndexOf(':')).Trim().ToLowerInvariant()] = line.Substring(line.IndexOf(':') + 1).Trim();
                }
            }

            // A Content-Length that is not a number throws here, which ends the connection with no
            // reply. A real server would answer 400.
            int length = int.Parse(request.GetValueOrDefault("content-length", "0"));
            var content = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(content, read, length - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                if (b == '$' && line.Length == 0)
                {
                    int channel = stream.ReadByte(), high = stream.ReadByte(), low = stream.ReadByte();
                    if (low < 0)
                    {
                        return null;
                    }
                    for (int skip = (high << 8) | low; skip > 0; skip--)
                    {
                        if (stream.ReadByte() < 0)
                        {
                            return null;
                        }
                    }
                    continue;
                }
                if (b == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }
                line.Append((char)b);
            }
        }
        #endregion
    }
}
