/*
 * Carries one discovered device's scope URIs, ONVIF port, IP address, MAC address and name as
 * settable properties.
 */
using System;
using System.Collections.ObjectModel;

namespace Connection.Extensions
{
    public class DiscoveryEventArgs
    {
        public Collection<Uri> Scopes { get; set; }
        public string OnvifPort { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string Name { get; set; }
    }
}
