using System.Xml.Linq;
using System.Xml.Serialization;

namespace IXVEVO.Libs.WsdDiscovery.Serialization
{
    /// <summary>
    /// A WS-Addressing 2004/08 endpoint reference; only its Address is read.
    /// </summary>
    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class EndpointReferenceType
    {
        public AttributedURI Address;
    }

    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class AttributedURI
    {
        [XmlText(DataType = "anyURI")]
        public string Value;
    }

    /// <summary>
    /// Types is a space-separated list of QNames whose prefixes the sender declares.
    /// </summary>
    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ProbeType
    {
        public string Types;
    }

    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ProbeMatchesType
    {
        [XmlElement("ProbeMatch")]
        public ProbeMatchType[] ProbeMatch;
    }

    /// <summary>
    /// Scopes and MetadataVersion are mapped so that Any holds only the extension elements that follow
    /// them, such as a vendor extension.
    /// </summary>
    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ProbeMatchType
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType EndpointReference;

        public string Types;

        public string Scopes;

        public string XAddrs;

        public uint MetadataVersion;

        [XmlAnyElement]
        public XElement[] Any;
    }

    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ResolveType
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType EndpointReference;
    }

    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ResolveMatchesType
    {
        public ResolveMatchType ResolveMatch;
    }

    /// <summary>
    /// Mapped like ProbeMatchType, so that Any holds only the extension elements.
    /// </summary>
    [XmlType(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    public class ResolveMatchType
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType EndpointReference;

        public string Types;

        public string Scopes;

        public string XAddrs;

        public uint MetadataVersion;

        [XmlAnyElement]
        public XElement[] Any;
    }
}
