using IXVEVO.Libs.WsdDiscovery.Serialization;
using System.Xml.Serialization;

namespace IXVEVO.WsdDiscovery.Serialization
{
    /// <summary>
    /// A SOAP 1.2 envelope as WS-Discovery and WS-Transfer send it.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    [XmlRoot("Envelope", Namespace = "http://www.w3.org/2003/05/soap-envelope", IsNullable = false)]
    public class Envelope
    {
        [XmlElement("Header", Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public Header header;

        [XmlElement("Body", Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public Body body;
    }

    /// <summary>
    /// The SOAP body: one of the discovery messages or the metadata of a WS-Transfer GetResponse; the
    /// others stay null.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    public class Body
    {
        [XmlElement("Probe", Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public ProbeType ProbeType;

        [XmlElement("ProbeMatches", Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public ProbeMatchesType ProbeMatchesType;

        [XmlElement("Resolve", Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public ResolveType ResolveType;

        [XmlElement("ResolveMatches", Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public ResolveMatchesType ResolveMatchesType;

        [XmlElement("Metadata", Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex")]
        public Metadata MetadataType;
    }
}
