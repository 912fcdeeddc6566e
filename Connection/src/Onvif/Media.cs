/*
 * Gives a WCF client for the media service: profiles are listed, a stream address is asked for one
 * profile, and a profile's video encoder configuration is read, its allowed options queried and a
 * changed copy written back. MediaClient passes each call to its channel, unwrapping the profile
 * list from its response message. The configuration classes are meant to round-trip, so their
 * member order and which members are value types decide what a write-back sends.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

// Handwritten minimal client for the ONVIF Media service (ver10): only the operations and data members the code uses.
namespace MediaWSDL.Media
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/media/wsdl")]
    [XmlSerializerFormat]
    public interface Media
    {
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetProfiles", ReplyAction = "*")]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetStreamUri", ReplyAction = "*")]
        [return: MessageParameter(Name = "MediaUri")]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfiguration", ReplyAction = "*")]
        [return: MessageParameter(Name = "Configuration")]
        VideoEncoderConfiguration GetVideoEncoderConfiguration(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurationOptions", ReplyAction = "*")]
        [return: MessageParameter(Name = "Options")]
        VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetVideoEncoderConfiguration", ReplyAction = "*")]
        void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence);
    }

    /// <summary>
    /// An empty wrapped message contract: the request body is just an empty GetProfiles element.
    /// </summary>
    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public class GetProfilesRequest
    {
    }

    /// <summary>
    /// XmlElement makes each profile a repeated Profiles element directly inside the wrapper, with
    /// no array element around them.
    /// </summary>
    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public class GetProfilesResponse
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Profiles")]
        public Profile[] Profiles;
    }

    public class MediaClient : ClientBase<Media>
    {
        public MediaClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Profile[] GetProfiles()
        {
            // Callers get the bare array; the wrapper object is not kept.
            return Channel.GetProfiles(new GetProfilesRequest()).Profiles;
        }

        public MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken)
        {
            return Channel.GetStreamUri(StreamSetup, ProfileToken);
        }

        public VideoEncoderConfiguration GetVideoEncoderConfiguration(string ConfigurationToken)
        {
            return Channel.GetVideoEncoderConfiguration(ConfigurationToken);
        }

        public VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken)
        {
            return Channel.GetVideoEncoderConfigurationOptions(ConfigurationToken, ProfileToken);
        }

        public void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence)
        {
            Channel.SetVideoEncoderConfiguration(Configuration, ForcePersistence);
        }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Profile
    {
        /// <summary>
        /// The profile token is an XML attribute; it is what GetStreamUri and
        /// GetVideoEncoderConfigurationOptions take as ProfileToken.
        /// </summary>
        [XmlAttribute]
        public string token { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Only SourceToken is mapped, the token of the video source this profile draws from.
        /// </summary>
        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }
        public VideoEncoderConfiguration VideoEncoderConfiguration { get; set; }
        /// <summary>
        /// Only the token is mapped; the full configuration is a separate type in the PTZ client.
        /// </summary>
        public PTZConfiguration PTZConfiguration { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class VideoSourceConfiguration
    {
        public string SourceToken { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class PTZConfiguration
    {
        [XmlAttribute]
        public string token { get; set; }
    }

    /* Members in schema order; Name, UseCount, Encoding, Resolution, Quality, Multicast and SessionTimeout are required when sent back */
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class VideoEncoderConfiguration
    {
        [XmlAttribute]
        public string token { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Value-type members are always written: UseCount, Quality and Encoding go out even as 0
        /// or JPEG when never set, so a configuration sent back needs to start from one read with
        /// GetVideoEncoderConfiguration.
        /// </summary>
        public int UseCount { get; set; }
        public VideoEncoding Encoding { get; set; }
        public VideoResolution Resolution { get; set; }
        public float Quality { get; set; }
        /// <summary>
        /// Reference members left null are omitted on writing; RateControl and H264 are optional,
        /// but a null Resolution or Multicast leaves out elements marked required above.
        /// </summary>
        public VideoRateControl RateControl { get; set; }
        public H264Configuration H264 { get; set; }
        public MulticastConfiguration Multicast { get; set; }
        /// <summary>
        /// Kept as the duration text from the reply, not parsed, so it goes back unchanged.
        /// </summary>
        public string SessionTimeout { get; set; }
    }

    /// <summary>
    /// Member names are the XML text; an unknown value in a reply makes deserialization fail.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum VideoEncoding
    {
        JPEG,
        MPEG4,
        H264
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class VideoResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class VideoRateControl
    {
        public int FrameRateLimit { get; set; }
        public int EncodingInterval { get; set; }
        public int BitrateLimit { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class H264Configuration
    {
        public int GovLength { get; set; }
        public H264Profile H264Profile { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum H264Profile
    {
        Baseline,
        Main,
        Extended,
        High
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class MulticastConfiguration
    {
        /// <summary>
        /// Only the IPv4 text is mapped, so an IPv6 multicast address in a reply is not kept when
        /// sent back.
        /// </summary>
        public IPAddress Address { get; set; }
        public int Port { get; set; }
        public int TTL { get; set; }
        public bool AutoStart { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class IPAddress
    {
        public IPType Type { get; set; }
        public string IPv4Address { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum IPType
    {
        IPv4,
        IPv6
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class VideoEncoderConfigurationOptions
    {
        /// <summary>
        /// Quality bounds come as integers although Quality itself is a float.
        /// </summary>
        public IntRange QualityRange { get; set; }
        public H264Options H264 { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class IntRange
    {
        public int Min { get; set; }
        public int Max { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class H264Options
    {
        /// <summary>
        /// Each allowed resolution is a repeated sibling element, not wrapped in an array element.
        /// </summary>
        [XmlElement("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }
        public IntRange GovLengthRange { get; set; }
        public IntRange FrameRateRange { get; set; }
        public IntRange EncodingIntervalRange { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class StreamSetup
    {
        /// <summary>
        /// Stream is always written; a null Transport leaves out the transport element.
        /// </summary>
        public StreamType Stream { get; set; }
        public Transport Transport { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum StreamType
    {
        /// <summary>
        /// XmlEnum supplies the hyphenated text that a C# identifier cannot hold.
        /// </summary>
        [XmlEnum("RTP-Unicast")]
        RTPUnicast
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class Transport
    {
        public TransportProtocol Protocol { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum TransportProtocol
    {
        /// <summary>
        /// UDP is the only protocol that can be requested.
        /// </summary>
        UDP
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class MediaUri
    {
        /// <summary>
        /// Only the address is read; the rest of the reply is ignored.
        /// </summary>
        public string Uri { get; set; }
    }
}
