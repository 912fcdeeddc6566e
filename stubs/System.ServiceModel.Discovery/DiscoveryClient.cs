// Stand-in for System.ServiceModel.Discovery (.NET Framework WCF), which .NET 10 does not have:
// the WS-Discovery client with only the members Connection's Discovery.cs calls. It sends a real SOAP 1.2
// WS-Discovery (April 2005) Probe over UDP and parses the ProbeMatches. The target is the multicast address
// 239.255.255.250:3702 unless the environment variable WSDISCOVERY_ENDPOINT (host:port) names another one.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace System.ServiceModel.Discovery
{
    public class DiscoveryClient
    {
        static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";

        UdpDiscoveryEndpoint _endpoint;
        CancellationTokenSource _cancel;

        public event EventHandler<FindProgressChangedEventArgs> FindProgressChanged;
        public event EventHandler<FindCompletedEventArgs> FindCompleted;

        public DiscoveryClient(UdpDiscoveryEndpoint discoveryEndpoint)
        {
            _endpoint = discoveryEndpoint;
        }

        public void FindAsync(FindCriteria criteria)
        {
            _cancel = new CancellationTokenSource();
            var context = SynchronizationContext.Current;
            var token = _cancel.Token;
            Task.Run(() => Find(criteria, context, token));
        }

        /// <summary>
        /// Cancels the pending find that was started with this user state (FindAsync(criteria) has none)
        /// </summary>
        public void CancelAsync(object userState)
        {
            if (_cancel != null && userState == null)
            {
                _cancel.Cancel();
            }
        }

        private async Task Find(FindCriteria criteria, SynchronizationContext context, CancellationToken token)
        {
            Exception error = null;
            var version = _endpoint.DiscoveryVersion;
            string messageId = "urn:uuid:" + Guid.NewGuid();
            try
            {
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    var target = _endpoint.GetTarget();
                    udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
                    timeout.CancelAfter(criteria.Duration);

                    byte[] probe = Encoding.UTF8.GetBytes(CreateProbe(version, messageId, criteria));
                    foreach (int delay in new[] { 0, 100, 200 })
                    {
                        await Task.Delay(delay, timeout.Token);
                        await udp.SendAsync(probe, probe.Length, target);
                    }

                    var seen = new HashSet<string>();
                    while (seen.Count < criteria.MaxResults)
                    {
                        var datagram = await udp.ReceiveAsync(timeout.Token);
                        foreach (var match in ParseProbeMatches(version, messageId, datagram.Buffer))
                        {
                            if (seen.Count < criteria.MaxResults && seen.Add(match.Key))
                            {
                                Raise(context, () => FindProgressChanged?.Invoke(this, new FindProgressChangedEventArgs(match.Value)));
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                error = e;
            }
            Raise(context, () => FindCompleted?.Invoke(this, new FindCompletedEventArgs(error, token.IsCancellationRequested, null)));
        }

        private static void Raise(SynchronizationContext context, Action raise)
        {
            if (context != null)
            {
                context.Post(_ => raise(), null);
            }
            else
            {
                raise();
            }
        }

        private static string CreateProbe(DiscoveryVersion version, string messageId, FindCriteria criteria)
        {
            XNamespace wsa = version.AddressingNamespace;
            XNamespace d = version.Namespace;
            var types = new XElement(d + "Types");
            int i = 0;
            foreach (var name in criteria.ContractTypeNames)
            {
                string prefix = "dn" + i++;
                types.Add(new XAttribute(XNamespace.Xmlns + prefix, name.Namespace));
                types.Value = (types.Value + " " + prefix + ":" + name.Name).Trim();
            }

            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "a", wsa.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "d", d.NamespaceName),
                new XElement(Soap + "Header",
                    new XElement(wsa + "Action", version.Namespace + "/Probe"),
                    new XElement(wsa + "MessageID", messageId),
                    new XElement(wsa + "ReplyTo", new XElement(wsa + "Address", version.AddressingNamespace + "/role/anonymous")),
                    new XElement(wsa + "To", version.To)),
                new XElement(Soap + "Body", new XElement(d + "Probe", types)));
            return envelope.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Reads the matches of a ProbeMatches reply to our probe, keyed by endpoint address; anything else gives none
        /// </summary>
        private static IEnumerable<KeyValuePair<string, EndpointDiscoveryMetadata>> ParseProbeMatches(DiscoveryVersion version, string messageId, byte[] datagram)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(Encoding.UTF8.GetString(datagram));
            }
            catch (XmlException)
            {
                yield break;
            }

            var header = document.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Header");
            string action = header?.Elements().FirstOrDefault(e => e.Name.LocalName == "Action")?.Value.Trim();
            string relatesTo = header?.Elements().FirstOrDefault(e => e.Name.LocalName == "RelatesTo")?.Value.Trim();
            if (action == null || !action.EndsWith("/ProbeMatches") || (relatesTo != null && relatesTo != messageId))
            {
                yield break;
            }

            foreach (var match in document.Descendants().Where(e => e.Name.LocalName == "ProbeMatch"))
            {
                var metadata = new EndpointDiscoveryMetadata();
                AddUris(metadata.ListenUris, Child(match, "XAddrs"));
                AddUris(metadata.Scopes, Child(match, "Scopes"));
                string address = match.Descendants().FirstOrDefault(e => e.Name.LocalName == "Address")?.Value.Trim();
                // A ProbeMatch without any usable XAddrs is dropped here. WCF reports such
                // endpoints as found and leaves resolving their addresses to the caller.
                if (metadata.ListenUris.Count > 0)
                {
                    yield return new KeyValuePair<string, EndpointDiscoveryMetadata>(address ?? metadata.ListenUris[0].AbsoluteUri, metadata);
                }
            }
        }

        private static string Child(XElement element, string localName)
        {
            return element.Elements().FirstOrDefault(e => e.Name.LocalName == localName)?.Value ?? "";
        }

        private static void AddUris(Collection<Uri> uris, string list)
        {
            foreach (string item in list.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Uri.TryCreate(item, UriKind.Absolute, out Uri uri))
                {
                    uris.Add(uri);
                }
            }
        }
    }

    public class DiscoveryVersion
    {
        public static readonly DiscoveryVersion WSDiscoveryApril2005 = new DiscoveryVersion(
            "http://schemas.xmlsoap.org/ws/2005/04/discovery",
            "http://schemas.xmlsoap.org/ws/2004/08/addressing",
            "urn:schemas-xmlsoap-org:ws:2005:04:discovery");

        private DiscoveryVersion(string ns, string addressingNamespace, string to)
        {
            Namespace = ns;
            AddressingNamespace = addressingNamespace;
            To = to;
        }

        public string Namespace { get; }
        public string AddressingNamespace { get; }
        public string To { get; }
    }

    public class UdpDiscoveryEndpoint
    {
        public UdpDiscoveryEndpoint(DiscoveryVersion discoveryVersion)
        {
            DiscoveryVersion = discoveryVersion;
            Target = Environment.GetEnvironmentVariable("WSDISCOVERY_ENDPOINT") ?? "239.255.255.250:3702";
        }

        public DiscoveryVersion DiscoveryVersion { get; }

        /// <summary>
        /// host:port the probe is sent to
        /// </summary>
        public string Target { get; }

        internal IPEndPoint GetTarget()
        {
            int colon = Target.LastIndexOf(':');
            string host = Target.Substring(0, colon);
            int port = int.Parse(Target.Substring(colon + 1));
            if (!IPAddress.TryParse(host, out IPAddress address))
            {
                address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            return new IPEndPoint(address, port);
        }
    }

    public class FindCriteria
    {
        public Collection<System.Xml.XmlQualifiedName> ContractTypeNames { get; } = new Collection<System.Xml.XmlQualifiedName>();
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(20);
        public int MaxResults { get; set; } = int.MaxValue;
    }

    /// <summary>
    /// Has only ListenUris and Scopes, unlike WCF's class, which also carries the endpoint Address,
    /// ContractTypeNames and Version. The address a reply gives is used here only as the key that
    /// drops repeated matches.
    /// </summary>
    public class EndpointDiscoveryMetadata
    {
        public Collection<Uri> ListenUris { get; } = new Collection<Uri>();
        public Collection<Uri> Scopes { get; } = new Collection<Uri>();
    }

    /// <summary>
    /// Derives from EventArgs rather than ProgressChangedEventArgs as in WCF, so there is no
    /// ProgressPercentage or UserState.
    /// </summary>
    public class FindProgressChangedEventArgs : EventArgs
    {
        public FindProgressChangedEventArgs(EndpointDiscoveryMetadata metadata)
        {
            EndpointDiscoveryMetadata = metadata;
        }

        public EndpointDiscoveryMetadata EndpointDiscoveryMetadata { get; }
    }

    /// <summary>
    /// Carries no Result, unlike WCF's, whose Result lists every endpoint found. Here the endpoints
    /// arrive only through FindProgressChanged, and Cancelled is true only after CancelAsync, not
    /// when Duration runs out.
    /// </summary>
    public class FindCompletedEventArgs : AsyncCompletedEventArgs
    {
        public FindCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
        }
    }
}
