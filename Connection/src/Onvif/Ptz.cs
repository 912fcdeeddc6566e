/*
 * Gives a WCF client for the PTZ service: a configuration is read by token, its movement spaces
 * queried, a changed configuration written back, and continuous movement started. PTZClient passes
 * each call to its channel; ContinuousMove is declared Task-returning, so WCF runs it
 * asynchronously and the task ends when the reply arrives or the call fails.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

// Handwritten minimal client for the ONVIF PTZ service (ver20): only the operations and data members the code uses.
namespace PtzWSDL.Ptz
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver20/ptz/wsdl")]
    [XmlSerializerFormat]
    public interface PTZ
    {
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetConfiguration", ReplyAction = "*")]
        [return: MessageParameter(Name = "PTZConfiguration")]
        PTZConfiguration GetConfiguration(string PTZConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetConfigurationOptions", ReplyAction = "*")]
        [return: MessageParameter(Name = "PTZConfigurationOptions")]
        PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/SetConfiguration", ReplyAction = "*")]
        void SetConfiguration(PTZConfiguration PTZConfiguration, bool ForcePersistence);

        /// <summary>
        /// WCF drops the Async suffix of a Task-returning method, so the request wrapper is named
        /// ContinuousMove.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/ContinuousMove", ReplyAction = "*")]
        Task ContinuousMoveAsync(string ProfileToken, PTZSpeed Velocity, string Timeout);
    }

    public class PTZClient : ClientBase<PTZ>
    {
        public PTZClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public PTZConfiguration GetConfiguration(string PTZConfigurationToken)
        {
            return Channel.GetConfiguration(PTZConfigurationToken);
        }

        public PTZConfigurationOptions GetConfigurationOptions(string ConfigurationToken)
        {
            return Channel.GetConfigurationOptions(ConfigurationToken);
        }

        public void SetConfiguration(PTZConfiguration PTZConfiguration, bool ForcePersistence)
        {
            Channel.SetConfiguration(PTZConfiguration, ForcePersistence);
        }

        /// <summary>
        /// Returns the channel's task without awaiting it; faults surface when the caller awaits.
        /// </summary>
        public Task ContinuousMoveAsync(string ProfileToken, PTZSpeed Velocity, string Timeout)
        {
            return Channel.ContinuousMoveAsync(ProfileToken, Velocity, Timeout);
        }
    }

    /* Members in schema order; Name, UseCount and NodeToken are required when sent back */
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZConfiguration
    {
        [XmlAttribute]
        public string token { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// UseCount is a value type and always written, even as 0 on a configuration never read
        /// from the device.
        /// </summary>
        public int UseCount { get; set; }
        public string NodeToken { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZConfigurationOptions
    {
        public PTZSpaces Spaces { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZSpaces
    {
        /// <summary>
        /// XmlElement turns each space description into a repeated element, one per coordinate
        /// space the device offers.
        /// </summary>
        [XmlElement("ContinuousPanTiltVelocitySpace")]
        public Space2DDescription[] ContinuousPanTiltVelocitySpace { get; set; }
        [XmlElement("ContinuousZoomVelocitySpace")]
        public Space1DDescription[] ContinuousZoomVelocitySpace { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Space2DDescription
    {
        /// <summary>
        /// anyURI keeps the space identifier as plain text; it is what Vector2D.space or
        /// Vector1D.space takes to pick that space.
        /// </summary>
        [XmlElement(DataType = "anyURI")]
        public string URI { get; set; }
        /// <summary>
        /// XRange and YRange bound the velocities of this space; a null range means the reply left
        /// it out.
        /// </summary>
        public FloatRange XRange { get; set; }
        public FloatRange YRange { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Space1DDescription
    {
        [XmlElement(DataType = "anyURI")]
        public string URI { get; set; }
        public FloatRange XRange { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class FloatRange
    {
        public float Min { get; set; }
        public float Max { get; set; }
    }

    /// <summary>
    /// Velocity for ContinuousMove; a null PanTilt or Zoom leaves that axis out of the request.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZSpeed
    {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZVector
    {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Vector2D
    {
        /// <summary>
        /// Coordinates are attributes and always written; e.g. x = 0.5, y = -0.25 gives PanTilt
        /// x="0.5" y="-0.25", plus space when it is not null.
        /// </summary>
        [XmlAttribute]
        public float x { get; set; }
        [XmlAttribute]
        public float y { get; set; }
        [XmlAttribute(DataType = "anyURI")]
        public string space { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Vector1D
    {
        /// <summary>
        /// Zoom has only the x coordinate, also written as an attribute.
        /// </summary>
        [XmlAttribute]
        public float x { get; set; }
        [XmlAttribute(DataType = "anyURI")]
        public string space { get; set; }
    }
}
