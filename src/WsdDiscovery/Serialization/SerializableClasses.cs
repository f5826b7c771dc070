using System.Xml.Serialization;

namespace IXVEVO.WsdDiscovery.Serialization
{
    /// <summary>
    /// XmlSerializer places the Address child in the WS-Addressing namespace, so a reply whose
    /// Address is in a different namespace leaves this field null.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    [XmlRoot(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", ElementName = "ReplyTo", IsNullable = false)]
    public class ReplyTo
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", IsNullable = false)]
        public string Address;
    }
    [XmlType(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    [XmlRoot(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", ElementName = "From", IsNullable = false)]
    public class From
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", IsNullable = false)]
        public string Address;
    }

    /// <summary>
    /// The root element name is "Body" even though the class maps the SOAP header, so deserializing
    /// a standalone Header element by this root fails.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    [XmlRoot(Namespace = "http://www.w3.org/2003/05/soap-envelope", ElementName = "Body", IsNullable = false)]
    public class Header
    {
        /// <summary>
        /// Every header field is read from the WS-Addressing namespace, not the SOAP envelope one;
        /// changing a namespace makes that field silently deserialize as null.
        /// </summary>
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", IsNullable = false)]
        public string To;
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", IsNullable = false)]
        public string Action;
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", IsNullable = false)]
        public string MessageID;
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", IsNullable = false)]
        public ReplyTo ReplyTo;
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing", IsNullable = false)]
        public From From;
    }
}
