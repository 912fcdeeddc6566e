/*
 * Gives a WCF client for the media2 profile query: Media2Client packs an optional profile token
 * and the requested configuration types into the wrapped request and returns the profile array of
 * the reply. MediaProfile declares no members, so of each returned profile nothing but its place
 * in the array is kept.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

// Handwritten minimal client for the ONVIF Media2 service (ver20): the one operation the code names (GetMedia2Client, GetProfile2).
namespace Media2WSDL.Media2
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver20/media/wsdl")]
    [XmlSerializerFormat]
    public interface Media2
    {
        [OperationContract(Action = "http://www.onvif.org/ver20/media/wsdl/GetProfiles", ReplyAction = "*")]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);
    }

    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = "http://www.onvif.org/ver20/media/wsdl", IsWrapped = true)]
    public class GetProfilesRequest
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/media/wsdl", Order = 0)]
        public string Token;

        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/media/wsdl", Order = 1)]
        [XmlElement("Type")]
        public string[] Type;
    }

    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = "http://www.onvif.org/ver20/media/wsdl", IsWrapped = true)]
    public class GetProfilesResponse
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/media/wsdl", Order = 0)]
        [XmlElement("Profiles")]
        public MediaProfile[] Profiles;
    }

    public class Media2Client : ClientBase<Media2>
    {
        public Media2Client(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public MediaProfile[] GetProfiles(string Token, string[] Type)
        {
            return Channel.GetProfiles(new GetProfilesRequest() { Token = Token, Type = Type }).Profiles;
        }
    }

    /// <summary>
    /// Unlike the other data types, mapped to the service's own namespace; with no members, any
    /// child content in the reply is ignored.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver20/media/wsdl")]
    public class MediaProfile
    {
    }
}
