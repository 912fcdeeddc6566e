/*
 * Searches the local network for ONVIF video transmitters with WS-Discovery over UDP. It reports
 * each responder through DeviceFoundEvent, and SearchCompletedEvent when the search finishes.
 * DiscoverDevices starts an asynchronous search lasting up to 20 seconds, and StopSearch cancels
 * it. For every response, the first listen URI is parsed for IP and port, the MAC address is
 * looked up from the IP, and a name is taken from the scopes.
 */
using Connection.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel.Discovery;

namespace Connection
{
    public class Discovery
    {
        public DiscoveryClient _discoveryClient;
        public event EventHandler<DiscoveryEventArgs> DeviceFoundEvent;
        public event EventHandler<EventArgs> SearchCompletedEvent;

        public void DiscoverDevices()
        {
            Console.WriteLine("\nFinding IP camera Service ..");

            var discoveryEndpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
            // Each call makes a new client and overwrites this field, so StopSearch cancels only
            // the most recent search.
            _discoveryClient = new DiscoveryClient(discoveryEndpoint);
            _discoveryClient.FindProgressChanged += DiscoveryClientFindProgressChanged;
            _discoveryClient.FindCompleted += FindCompleted;

            var criteria = new FindCriteria();
            // Only devices advertising the ONVIF NetworkVideoTransmitter type answer this probe.
            criteria.ContractTypeNames.Add(new System.Xml.XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl"));
            // The search is bounded by time, not by result count, since MaxResults is effectively
            // unlimited.
            criteria.Duration = TimeSpan.FromSeconds(20);
            criteria.MaxResults = Int32.MaxValue;
            _discoveryClient.FindAsync(criteria);

        }
        public void StopSearch()
        {
            if(_discoveryClient != null)
            {
                _discoveryClient.CancelAsync(null);
            }
        }

        private void FindCompleted(object sender, FindCompletedEventArgs e)
        {
            if (SearchCompletedEvent != null)
            {
                SearchCompletedEvent(this, new EventArgs());
            }
            Console.WriteLine("search completed");
        }

        private void DiscoveryClientFindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
          
            // Only the first listen URI is used; First throws when a response lists none.
            var camUrl = e.EndpointDiscoveryMetadata.ListenUris.First().AbsoluteUri;
            

            Console.WriteLine(camUrl);
            if (DeviceFoundEvent != null)
            {

                var ip = Extractors.GetIpAddress(camUrl);
                var mac = Extractors.GetMacAddress(ip);
                var name = GetDeviceName(e.EndpointDiscoveryMetadata.Scopes);
                var port = Extractors.GetOnvifPort(camUrl);

                var deviceFound = new DiscoveryEventArgs() { OnvifPort = port, Scopes = e.EndpointDiscoveryMetadata.Scopes, IpAddress = ip, MacAddress = mac, Name = name };
                // The sender is passed as null rather than this instance.
                DeviceFoundEvent(null, deviceFound);
            }

        }

        public string GetDeviceName(Collection<Uri> scopes)
        {
            string name = "NoName";
            foreach (var uri in scopes)
            {
                if (uri.AbsolutePath.Contains("name"))
                {
                    // The last matching scope wins. A scope whose path is "/name/Garage" splits
                    // into "/", "name/", "Garage" and gives "Garage". The match is case-sensitive
                    // and also hits "name" inside a longer word, and "NoName" is returned when
                    // nothing matches.
                    name = uri.Segments[uri.Segments.Length - 1];
                }
            }
            return name;
        }
    }
}
