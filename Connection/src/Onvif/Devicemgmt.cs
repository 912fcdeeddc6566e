/*
 * Gives a WCF client for the device service's capability query: DeviceClient hands each call to
 * the channel opened for the binding and address it is built with, and the XmlSerializer writes
 * each requested category as its own Category element. The reply type declares no members, so the
 * XmlSerializer reads a reply but keeps none of its content.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

// Handwritten minimal client for the ONVIF Device service (ver10): the one operation the code names (RemoteConnection.GetMedia2Client).
namespace DevicemgmtWSDL.Devicemgmt
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/device/wsdl")]
    [XmlSerializerFormat]
    public interface Device
    {
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetCapabilities", ReplyAction = "*")]
        [return: MessageParameter(Name = "Capabilities")]
        Capabilities GetCapabilities([XmlElement("Category")] CapabilityCategory[] Category);
    }

    public class DeviceClient : ClientBase<Device>
    {
        public DeviceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Capabilities GetCapabilities(CapabilityCategory[] Category)
        {
            return Channel.GetCapabilities(Category);
        }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum CapabilityCategory
    {
        All
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Capabilities
    {
    }
}
