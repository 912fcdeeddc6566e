// Stand-in for an ONVIF IP camera: command line start of StandInCamera for a try of the program.
using System;
using System.Threading;

namespace OnvifCamera
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int onvifPort = 8080, discoveryPort = 3702, rtspPort = 8554;
            var camera = new StandInCamera();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--onvif-port": onvifPort = int.Parse(args[i + 1]); break;
                    case "--discovery-port": discoveryPort = int.Parse(args[i + 1]); break;
                    case "--rtsp-port": rtspPort = int.Parse(args[i + 1]); break;
                    case "--user": camera.UserName = args[i + 1]; break;
                    case "--password": camera.Password = args[i + 1]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }

            camera.Start(onvifPort, discoveryPort, rtspPort);
            Console.WriteLine("ONVIF http://127.0.0.1:" + camera.OnvifPort + "/  WS-Discovery udp 127.0.0.1:" + camera.DiscoveryPort
                + "  RTSP rtsp://127.0.0.1:" + camera.RtspPort + "/stream1" + (camera.UserName != null ? "  (Digest user " + camera.UserName + ")" : ""));
            Console.WriteLine("Ctrl+C stops it.");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            camera.Dispose();
        }
    }
}
