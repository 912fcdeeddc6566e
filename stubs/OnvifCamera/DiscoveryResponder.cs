// Stand-in for an ONVIF IP camera: its WS-Discovery responder (target service), answering a Probe for
// NetworkVideoTransmitter (or for any type) with a ProbeMatches unicast to the sender, on a UDP port of 127.0.0.1.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace OnvifCamera
{
    public class DiscoveryResponder : IDisposable
    {
        const string OnvifNetwork = "http://www.onvif.org/ver10/network/wsdl";

        readonly StandInCamera _camera;
        readonly UdpClient _udp;
        readonly string _address = "urn:uuid:" + Guid.NewGuid();
        int _messageNumber;

        public DiscoveryResponder(StandInCamera camera, int port)
        {
            _camera = camera;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
            Task.Run(Serve);
        }

        public int Port { get; }

        public void Dispose()
        {
            _udp.Dispose();
        }

        private async Task Serve()
        {
            while (true)
            {
                UdpReceiveResult datagram;
                try
                {
                    datagram = await _udp.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                try
                {
                    string reply = Answer(XDocument.Parse(Encoding.UTF8.GetString(datagram.Buffer)));
                    if (reply != null)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        await _udp.SendAsync(bytes, bytes.Length, datagram.RemoteEndPoint);
                    }
                }
                catch (XmlException)
                {
                }
            }
        }

        /// <summary>
        /// The ProbeMatches for a Probe that asks for no type or for NetworkVideoTransmitter, else null
        /// </summary>
        private string Answer(XDocument request)
        {
            XNamespace soap = request.Root.Name.Namespace;
            var header = request.Root.Element(soap + "Header");
            var probe = request.Root.Element(soap + "Body")?.Elements().FirstOrDefault();
            var action = header?.Elements().FirstOrDefault(e => e.Name.LocalName == "Action");
            var messageId = header?.Elements().FirstOrDefault(e => e.Name.LocalName == "MessageID");
            if (probe == null || probe.Name.LocalName != "Probe" || action == null || messageId == null)
            {
                return null;
            }

            XNamespace d = probe.Name.Namespace;
            XNamespace wsa = action.Name.Namespace;
            // Only the Types of a Probe are checked. Any Scopes it carries are ignored, whereas a
            // real target service answers only when its scopes match.
            var types = probe.Element(d + "Types");
            if (types != null && types.Value.Trim().Length > 0 && !types.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Contains(':') ? (types.GetNamespaceOfPrefix(t.Split(':')[0]) ?? XNamespace.None) + t.Split(':')[1] : (types.GetDefaultNamespace() + t))
                .Any(n => n == XName.Get("NetworkVideoTransmitter", OnvifNetwork)))
            {
                return null;
            }

            XNamespace dn = OnvifNetwork;
            // InstanceId stays 1 on every run, though WS-Discovery expects it to grow each time
            // the service restarts. MessageNumber counts replies from 1.
            var reply = new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", soap.NamespaceName), new XAttribute(XNamespace.Xmlns + "a", wsa.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "d", d.NamespaceName), new XAttribute(XNamespace.Xmlns + "dn", OnvifNetwork),
                new XElement(soap + "Header",
                    new XElement(wsa + "Action", d.NamespaceName + "/ProbeMatches"),
                    new XElement(wsa + "MessageID", "urn:uuid:" + Guid.NewGuid()),
                    new XElement(wsa + "RelatesTo", messageId.Value.Trim()),
                    new XElement(wsa + "To", wsa.NamespaceName + "/role/anonymous"),
                    new XElement(d + "AppSequence", new XAttribute("InstanceId", 1), new XAttribute("MessageNumber", ++_messageNumber))),
                new XElement(soap + "Body", new XElement(d + "ProbeMatches", new XElement(d + "ProbeMatch",
                    new XElement(wsa + "EndpointReference", new XElement(wsa + "Address", _address)),
                    new XElement(d + "Types", "dn:NetworkVideoTransmitter"),
                    new XElement(d + "Scopes", "onvif://www.onvif.org/name/" + _camera.Name + " onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/hardware/StandIn"),
                    new XElement(d + "XAddrs", "http://127.0.0.1:" + _camera.OnvifPort + "/onvif/device_service"),
                    new XElement(d + "MetadataVersion", 1)))));
            return reply.ToString(SaveOptions.DisableFormatting);
        }
    }
}
