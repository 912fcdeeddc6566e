// Stand-in for an ONVIF IP camera: the SOAP operations it answers (Media ver10, Imaging ver20, PTZ ver20,
// Device ver10 GetCapabilities and Media ver20 GetProfiles).
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace OnvifCamera
{
    public partial class StandInCamera
    {
        public static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        public static readonly XNamespace Tt = "http://www.onvif.org/ver10/schema";
        public static readonly XNamespace Trt = "http://www.onvif.org/ver10/media/wsdl";
        public static readonly XNamespace Timg = "http://www.onvif.org/ver20/imaging/wsdl";
        public static readonly XNamespace Tptz = "http://www.onvif.org/ver20/ptz/wsdl";
        public static readonly XNamespace Ter = "http://www.onvif.org/ver10/error";
        public static readonly XNamespace Tds = "http://www.onvif.org/ver10/device/wsdl";
        public static readonly XNamespace Tr2 = "http://www.onvif.org/ver20/media/wsdl";

        const string PanTiltVelocitySpace = "http://www.onvif.org/ver10/tptz/PanTiltSpaces/VelocityGenericSpace";
        const string ZoomVelocitySpace = "http://www.onvif.org/ver10/tptz/ZoomSpaces/VelocityGenericSpace";

        public static string Envelope(XElement body)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "env", Soap.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "tt", Tt.NamespaceName), new XAttribute(XNamespace.Xmlns + "ter", Ter.NamespaceName),
                new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Only the operations listed below are answered; any other call, Stop included, gets an
        /// ActionNotSupported fault, while a real ONVIF device offers many more.
        /// </summary>
        private XElement Dispatch(XDocument request)
        {
            var call = request.Root.Element(Soap + "Body")?.Elements().FirstOrDefault()
                ?? throw new SoapFault("InvalidArgVal", "InvalidArgs", "empty body");
            string service = call.Name.NamespaceName;
            string operation = call.Name.LocalName;

            lock (_sync)
            {
                if (service == Trt.NamespaceName)
                {
                    switch (operation)
                    {
                        case "GetProfiles": return GetProfiles();
                        case "GetStreamUri": return GetStreamUri(Text(call, "ProfileToken"));
                        case "GetVideoEncoderConfiguration": return new XElement(Trt + "GetVideoEncoderConfigurationResponse", EncoderXml(Trt + "Configuration", Encoder(Text(call, "ConfigurationToken"))));
                        case "GetVideoEncoderConfigurationOptions": return GetVideoEncoderConfigurationOptions(Text(call, "ConfigurationToken"));
                        case "SetVideoEncoderConfiguration": return SetVideoEncoderConfiguration(Child(call, "Configuration"));
                    }
                }
                else if (service == Timg.NamespaceName)
                {
                    switch (operation)
                    {
                        case "GetImagingSettings": return GetImagingSettings(Text(call, "VideoSourceToken"));
                        case "GetOptions": return GetImagingOptions(Text(call, "VideoSourceToken"));
                        case "SetImagingSettings": return SetImagingSettings(Text(call, "VideoSourceToken"), Child(call, "ImagingSettings"));
                    }
                }
                else if (service == Tptz.NamespaceName)
                {
                    switch (operation)
                    {
                        case "GetConfiguration": return new XElement(Tptz + "GetConfigurationResponse", PtzConfigXml(Tptz + "PTZConfiguration", PtzConfig(Text(call, "PTZConfigurationToken"))));
                        case "GetConfigurationOptions": return GetPtzConfigurationOptions(Text(call, "ConfigurationToken"));
                        case "SetConfiguration": return SetPtzConfiguration(Child(call, "PTZConfiguration"));
                        case "ContinuousMove": return ContinuousMove(Text(call, "ProfileToken"), Child(call, "Velocity"), Text(call, "Timeout"));
                    }
                }
                else if (service == Tds.NamespaceName && operation == "GetCapabilities")
                {
                    // Reports only the Media service address whatever Category was asked for; a
                    // real device returns each category it supports.
                    return new XElement(Tds + "GetCapabilitiesResponse", new XElement(Tds + "Capabilities",
                        new XElement(Tt + "Media", new XElement(Tt + "XAddr", "http://127.0.0.1:" + OnvifPort + "/"))));
                }
                else if (service == Tr2.NamespaceName && operation == "GetProfiles")
                {
                    // Gives only each profile's token and Name; the Token and Type filters of the
                    // Media2 request are not read.
                    return new XElement(Tr2 + "GetProfilesResponse", Profiles.Select(p => new XElement(Tr2 + "Profiles",
                        new XAttribute("token", p.Token), new XElement(Tr2 + "Name", p.Name))));
                }
            }
            throw new SoapFault("ActionNotSupported", null, "The stand-in camera does not answer " + call.Name);
        }

        #region Media
        private XElement GetProfiles()
        {
            var response = new XElement(Trt + "GetProfilesResponse");
            foreach (var p in Profiles)
            {
                // Bounds stay fixed at 1920x1080 even after the encoder resolution is changed.
                response.Add(new XElement(Trt + "Profiles", new XAttribute("token", p.Token), new XAttribute("fixed", "true"),
                    new XElement(Tt + "Name", p.Name),
                    new XElement(Tt + "VideoSourceConfiguration", new XAttribute("token", p.SourceConfigToken),
                        new XElement(Tt + "Name", "VideoSourceConfig"), new XElement(Tt + "UseCount", Profiles.Count(q => q.SourceConfigToken == p.SourceConfigToken)),
                        new XElement(Tt + "SourceToken", p.SourceToken),
                        new XElement(Tt + "Bounds", new XAttribute("x", 0), new XAttribute("y", 0), new XAttribute("width", 1920), new XAttribute("height", 1080))),
                    EncoderXml(Tt + "VideoEncoderConfiguration", Encoders[p.EncoderToken]),
                    p.PtzToken == null ? null : PtzConfigXml(Tt + "PTZConfiguration", PtzConfigs[p.PtzToken])));
            }
            return response;
        }

        /// <summary>
        /// The StreamSetup of the request (stream type and transport) is not read; the same RTSP
        /// URI comes back for any setup.
        /// </summary>
        private XElement GetStreamUri(string profileToken)
        {
            var profile = Profile(profileToken);
            return new XElement(Trt + "GetStreamUriResponse", new XElement(Trt + "MediaUri",
                new XElement(Tt + "Uri", "rtsp://127.0.0.1:" + RtspPort + "/" + profile.Path),
                new XElement(Tt + "InvalidAfterConnect", false), new XElement(Tt + "InvalidAfterReboot", false), new XElement(Tt + "Timeout", "PT0S")));
        }

        /// <summary>
        /// The ConfigurationToken is only checked for existence; every encoder gets the same
        /// options, and ProfileToken is not read.
        /// </summary>
        private XElement GetVideoEncoderConfigurationOptions(string configurationToken)
        {
            Encoder(configurationToken);
            var o = EncoderOptions;
            var h264 = new XElement(Tt + "H264");
            foreach (var r in o.Resolutions)
            {
                h264.Add(new XElement(Tt + "ResolutionsAvailable", new XElement(Tt + "Width", r.Width), new XElement(Tt + "Height", r.Height)));
            }
            h264.Add(Range(Tt + "GovLengthRange", o.GovLengthMin, o.GovLengthMax), Range(Tt + "FrameRateRange", o.FrameRateMin, o.FrameRateMax),
                Range(Tt + "EncodingIntervalRange", o.EncodingIntervalMin, o.EncodingIntervalMax),
                new XElement(Tt + "H264ProfilesSupported", "Baseline"), new XElement(Tt + "H264ProfilesSupported", "Main"), new XElement(Tt + "H264ProfilesSupported", "High"));
            return new XElement(Trt + "GetVideoEncoderConfigurationOptionsResponse",
                new XElement(Trt + "Options", Range(Tt + "QualityRange", o.QualityMin, o.QualityMax), h264));
        }

        /// <summary>
        /// Encoding and H264Profile are taken as sent, with no check against the offered H264
        /// options, and ForcePersistence is not read; a missing Resolution, frame rate, interval or
        /// GovLength reads as 0 and fails the range check.
        /// </summary>
        private XElement SetVideoEncoderConfiguration(XElement x)
        {
            var config = Encoder(Attribute(x, "token"));
            var o = EncoderOptions;
            int width = Int(x, "Resolution", "Width"), height = Int(x, "Resolution", "Height");
            float quality = Float(x, "Quality");
            int frameRate = Int(x, "RateControl", "FrameRateLimit"), interval = Int(x, "RateControl", "EncodingInterval");
            int govLength = Int(x, "H264", "GovLength");
            if (!o.Resolutions.Contains((width, height)) || quality < o.QualityMin || quality > o.QualityMax
                || frameRate < o.FrameRateMin || frameRate > o.FrameRateMax || interval < o.EncodingIntervalMin || interval > o.EncodingIntervalMax
                || govLength < o.GovLengthMin || govLength > o.GovLengthMax)
            {
                throw new SoapFault("InvalidArgVal", "ConfigModify", "The configuration parameters are not possible to set");
            }

            config.Name = Text(x, "Name") ?? config.Name;
            config.UseCount = Int(x, "UseCount");
            config.Encoding = Text(x, "Encoding");
            (config.Width, config.Height, config.Quality) = (width, height, quality);
            (config.FrameRateLimit, config.EncodingInterval, config.BitrateLimit) = (frameRate, interval, Int(x, "RateControl", "BitrateLimit"));
            (config.GovLength, config.H264Profile) = (govLength, Text(Child(x, "H264"), "H264Profile"));
            config.SessionTimeout = Text(x, "SessionTimeout") ?? config.SessionTimeout;
            return new XElement(Trt + "SetVideoEncoderConfigurationResponse");
        }

        private static XElement EncoderXml(XName name, EncoderConfig c)
        {
            return new XElement(name, new XAttribute("token", c.Token),
                new XElement(Tt + "Name", c.Name), new XElement(Tt + "UseCount", c.UseCount), new XElement(Tt + "Encoding", c.Encoding),
                new XElement(Tt + "Resolution", new XElement(Tt + "Width", c.Width), new XElement(Tt + "Height", c.Height)),
                new XElement(Tt + "Quality", c.Quality),
                new XElement(Tt + "RateControl", new XElement(Tt + "FrameRateLimit", c.FrameRateLimit), new XElement(Tt + "EncodingInterval", c.EncodingInterval),
                    new XElement(Tt + "BitrateLimit", c.BitrateLimit)),
                new XElement(Tt + "H264", new XElement(Tt + "GovLength", c.GovLength), new XElement(Tt + "H264Profile", c.H264Profile)),
                new XElement(Tt + "Multicast", new XElement(Tt + "Address", new XElement(Tt + "Type", "IPv4"), new XElement(Tt + "IPv4Address", "0.0.0.0")),
                    new XElement(Tt + "Port", 0), new XElement(Tt + "TTL", 1), new XElement(Tt + "AutoStart", false)),
                new XElement(Tt + "SessionTimeout", c.SessionTimeout));
        }

        private CameraProfile Profile(string token)
        {
            return Profiles.FirstOrDefault(p => p.Token == token) ?? throw new SoapFault("InvalidArgVal", "NoProfile", "The requested profile token does not exist");
        }

        private EncoderConfig Encoder(string token)
        {
            return token != null && Encoders.TryGetValue(token, out var config) ? config : throw new SoapFault("InvalidArgVal", "NoConfig", "The requested configuration does not exist");
        }
        #endregion

        #region Imaging
        private void CheckSource(string token)
        {
            if (token != Imaging.SourceToken)
            {
                throw new SoapFault("InvalidArgVal", "NoSource", "The requested VideoSource does not exist");
            }
        }

        private XElement GetImagingSettings(string sourceToken)
        {
            CheckSource(sourceToken);
            return new XElement(Timg + "GetImagingSettingsResponse", new XElement(Timg + "ImagingSettings",
                new XElement(Tt + "Brightness", Imaging.Brightness), new XElement(Tt + "ColorSaturation", Imaging.ColorSaturation),
                new XElement(Tt + "Contrast", Imaging.Contrast), new XElement(Tt + "Sharpness", Imaging.Sharpness)));
        }

        private XElement GetImagingOptions(string sourceToken)
        {
            CheckSource(sourceToken);
            var options = new XElement(Timg + "ImagingOptions");
            foreach (string name in new[] { "Brightness", "ColorSaturation", "Contrast", "Sharpness" })
            {
                options.Add(new XElement(Tt + name, new XElement(Tt + "Min", Imaging.Min), new XElement(Tt + "Max", Imaging.Max)));
            }
            return new XElement(Timg + "GetOptionsResponse", options);
        }

        private XElement SetImagingSettings(string sourceToken, XElement x)
        {
            CheckSource(sourceToken);
            float? brightness = OptionalFloat(x, "Brightness"), saturation = OptionalFloat(x, "ColorSaturation");
            float? contrast = OptionalFloat(x, "Contrast"), sharpness = OptionalFloat(x, "Sharpness");
            // Only these four values are read; other settings in the request, such as exposure or
            // focus, are neither applied nor rejected.
            if (new[] { brightness, saturation, contrast, sharpness }.Any(v => v < Imaging.Min || v > Imaging.Max))
            {
                throw new SoapFault("InvalidArgVal", "SettingsInvalid", "The requested settings are incorrect");
            }
            Imaging.Brightness = brightness ?? Imaging.Brightness;
            Imaging.ColorSaturation = saturation ?? Imaging.ColorSaturation;
            Imaging.Contrast = contrast ?? Imaging.Contrast;
            Imaging.Sharpness = sharpness ?? Imaging.Sharpness;
            return new XElement(Timg + "SetImagingSettingsResponse");
        }
        #endregion

        #region PTZ
        private PtzConfig PtzConfig(string token)
        {
            return token != null && PtzConfigs.TryGetValue(token, out var config) ? config : throw new SoapFault("InvalidArgVal", "NoEntity", "No such PTZConfiguration on the device");
        }

        private static XElement PtzConfigXml(XName name, PtzConfig c)
        {
            return new XElement(name, new XAttribute("token", c.Token),
                new XElement(Tt + "Name", c.Name), new XElement(Tt + "UseCount", c.UseCount), new XElement(Tt + "NodeToken", c.NodeToken),
                new XElement(Tt + "DefaultContinuousPanTiltVelocitySpace", PanTiltVelocitySpace),
                new XElement(Tt + "DefaultContinuousZoomVelocitySpace", ZoomVelocitySpace),
                new XElement(Tt + "DefaultPTZTimeout", XmlConvert.ToString(c.DefaultTimeout)));
        }

        private XElement GetPtzConfigurationOptions(string token)
        {
            PtzConfig(token);
            return new XElement(Tptz + "GetConfigurationOptionsResponse", new XElement(Tptz + "PTZConfigurationOptions",
                new XElement(Tt + "Spaces",
                    new XElement(Tt + "ContinuousPanTiltVelocitySpace", new XElement(Tt + "URI", PanTiltVelocitySpace), FloatRange(Tt + "XRange", -1, 1), FloatRange(Tt + "YRange", -1, 1)),
                    new XElement(Tt + "ContinuousZoomVelocitySpace", new XElement(Tt + "URI", ZoomVelocitySpace), FloatRange(Tt + "XRange", -1, 1))),
                new XElement(Tt + "PTZTimeout", new XElement(Tt + "Min", "PT1S"), new XElement(Tt + "Max", "PT60S"))));
        }

        /// <summary>
        /// Only Name can change here; other fields of the request, timeouts included, are not
        /// applied.
        /// </summary>
        private XElement SetPtzConfiguration(XElement x)
        {
            var config = PtzConfig(Attribute(x, "token"));
            if (Text(x, "NodeToken") != config.NodeToken)
            {
                throw new SoapFault("InvalidArgVal", "ConfigModify", "The configuration parameters are not possible to set");
            }
            config.Name = Text(x, "Name") ?? config.Name;
            return new XElement(Tptz + "SetConfigurationResponse");
        }

        /* ONVIF wants the media profile token here; a profile without PTZ has no PTZ node */
        private XElement ContinuousMove(string profileToken, XElement velocity, string timeout)
        {
            var profile = Profile(profileToken);
            if (profile.PtzToken == null)
            {
                throw new SoapFault("InvalidArgVal", "NoPTZProfile", "The requested profile does not reference a PTZ configuration");
            }
            var panTilt = Child(velocity, "PanTilt");
            var zoom = Child(velocity, "Zoom");
            // The space attribute of PanTilt and Zoom is not read, so velocities are always taken
            // in the generic velocity space with range [-1, 1].
            double pan = AttributeFloat(panTilt, "x"), tilt = AttributeFloat(panTilt, "y"), zoomSpeed = AttributeFloat(zoom, "x");
            if (new[] { pan, tilt, zoomSpeed }.Any(v => v < -1 || v > 1))
            {
                throw new SoapFault("InvalidArgVal", "InvalidVelocity", "The requested speed is out of bounds");
            }
            Ptz.ContinuousMove(pan, tilt, zoomSpeed, timeout != null ? XmlConvert.ToTimeSpan(timeout) : PtzConfigs[profile.PtzToken].DefaultTimeout);
            return new XElement(Tptz + "ContinuousMoveResponse");
        }
        #endregion

        #region XML helpers
        private static XElement Child(XElement parent, string localName)
        {
            return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static string Text(XElement parent, string localName)
        {
            return Child(parent, localName)?.Value.Trim();
        }

        private static string Attribute(XElement element, string name)
        {
            return element?.Attribute(name)?.Value;
        }

        private static int Int(XElement parent, params string[] path)
        {
            var e = parent;
            foreach (string name in path)
            {
                e = Child(e, name);
            }
            return e == null ? 0 : XmlConvert.ToInt32(e.Value.Trim());
        }

        private static float Float(XElement parent, string localName)
        {
            return OptionalFloat(parent, localName) ?? 0;
        }

        private static float? OptionalFloat(XElement parent, string localName)
        {
            string text = Text(parent, localName);
            return text == null ? null : XmlConvert.ToSingle(text);
        }

        private static double AttributeFloat(XElement element, string name)
        {
            string text = Attribute(element, name);
            return text == null ? 0 : XmlConvert.ToDouble(text);
        }

        private static XElement Range(XName name, int min, int max)
        {
            return new XElement(name, new XElement(Tt + "Min", min), new XElement(Tt + "Max", max));
        }

        private static XElement FloatRange(XName name, float min, float max)
        {
            return new XElement(name, new XElement(Tt + "Min", min), new XElement(Tt + "Max", max));
        }
        #endregion
    }

    /// <summary>
    /// An ONVIF fault: env:Sender with the subcodes ter:&lt;code&gt; / ter:&lt;subcode&gt;
    /// </summary>
    public class SoapFault : Exception
    {
        public SoapFault(string code, string subcode, string reason) : base(reason)
        {
            Code = code;
            Subcode = subcode;
        }

        public string Code { get; }
        public string Subcode { get; }

        public XElement ToXml()
        {
            XNamespace env = StandInCamera.Soap, ter = StandInCamera.Ter;
            var inner = new XElement(env + "Subcode", new XElement(env + "Value", "ter:" + Code));
            if (Subcode != null)
            {
                inner.Add(new XElement(env + "Subcode", new XElement(env + "Value", "ter:" + Subcode)));
            }
            return new XElement(env + "Fault",
                new XElement(env + "Code", new XElement(env + "Value", "env:Sender"), inner),
                new XElement(env + "Reason", new XElement(env + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), Message)));
        }
    }
}
