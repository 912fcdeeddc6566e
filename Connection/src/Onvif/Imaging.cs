/*
 * Gives a WCF client for the imaging service of one video source, addressed by its token: settings
 * are read, their allowed ranges queried, changed settings written back and focus moved.
 * ImagingPortClient passes each call straight to its channel. ImagingSettings20 carries a
 * Specified flag per value, so a write-back sends only the values that came in the reply or were
 * assigned since.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

// Handwritten minimal client for the ONVIF Imaging service (ver20): only the operations and data members the code uses.
namespace ImagingWSDL.Imaging
{
    [ServiceContract(Namespace = "http://www.onvif.org/ver20/imaging/wsdl")]
    [XmlSerializerFormat]
    public interface ImagingPort
    {
        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/GetImagingSettings", ReplyAction = "*")]
        [return: MessageParameter(Name = "ImagingSettings")]
        ImagingSettings20 GetImagingSettings(string VideoSourceToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/GetOptions", ReplyAction = "*")]
        [return: MessageParameter(Name = "ImagingOptions")]
        ImagingOptions20 GetOptions(string VideoSourceToken);

        /// <summary>
        /// ForcePersistence is sent as a plain boolean element, and the caller gets no content from
        /// the reply.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/SetImagingSettings", ReplyAction = "*")]
        void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence);

        /// <summary>
        /// The focus move is only relative, by the Distance in FocusMove.Relative; a null Relative
        /// leaves that element out.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/imaging/wsdl/Move", ReplyAction = "*")]
        void Move(string VideoSourceToken, FocusMove Focus);
    }

    public class ImagingPortClient : ClientBase<ImagingPort>
    {
        public ImagingPortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ImagingSettings20 GetImagingSettings(string VideoSourceToken)
        {
            return Channel.GetImagingSettings(VideoSourceToken);
        }

        public ImagingOptions20 GetOptions(string VideoSourceToken)
        {
            return Channel.GetOptions(VideoSourceToken);
        }

        public void SetImagingSettings(string VideoSourceToken, ImagingSettings20 ImagingSettings, bool ForcePersistence)
        {
            Channel.SetImagingSettings(VideoSourceToken, ImagingSettings, ForcePersistence);
        }

        public void Move(string VideoSourceToken, FocusMove Focus)
        {
            Channel.Move(VideoSourceToken, Focus);
        }
    }

    /* Optional elements: each is sent back only when the camera reported it or it was set */
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class ImagingSettings20
    {
        /// <summary>
        /// Backing fields, so that each setter can also raise the matching Specified flag.
        /// </summary>
        float _brightness;
        float _colorSaturation;
        float _contrast;
        float _sharpness;

        public float Brightness
        {
            get { return _brightness; }
            // Assigning a value marks it for sending; e.g. after settings = GetImagingSettings(t)
            // with only Brightness and Contrast in the reply, setting settings.Sharpness = 50
            // makes SetImagingSettings send those three values and no ColorSaturation.
            set { _brightness = value; BrightnessSpecified = true; }
        }
        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML, yet the XmlSerializer still reads a
        /// NameSpecified property to decide whether to write the element; clearing it drops that
        /// value from the request.
        /// </summary>
        [XmlIgnore]
        public bool BrightnessSpecified { get; set; }

        public float ColorSaturation
        {
            get { return _colorSaturation; }
            set { _colorSaturation = value; ColorSaturationSpecified = true; }
        }
        [XmlIgnore]
        public bool ColorSaturationSpecified { get; set; }

        public float Contrast
        {
            get { return _contrast; }
            set { _contrast = value; ContrastSpecified = true; }
        }
        [XmlIgnore]
        public bool ContrastSpecified { get; set; }

        public float Sharpness
        {
            get { return _sharpness; }
            set { _sharpness = value; SharpnessSpecified = true; }
        }
        [XmlIgnore]
        public bool SharpnessSpecified { get; set; }
    }

    /// <summary>
    /// Allowed range of each setting; a member is null when the reply leaves it out.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class ImagingOptions20
    {
        public FloatRange Brightness { get; set; }
        public FloatRange ColorSaturation { get; set; }
        public FloatRange Contrast { get; set; }
        public FloatRange Sharpness { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class FloatRange
    {
        public float Min { get; set; }
        public float Max { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class FocusMove
    {
        public RelativeFocus Relative { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public class RelativeFocus
    {
        public float Distance { get; set; }
    }
}
