/*
 * XmlSerializer mapping types for a vendor extension block in device discovery data.
 * VendorExtension is the root. It holds plain string elements for network identity and device
 * details, a wrapped list of IPv6 addresses, and a nested DeviceIdentification element with make
 * and model. Its child elements come from two namespaces that differ from the root's own, so each
 * property's namespace must match the incoming XML or the value stays null.
 */
namespace IXVEVO.WsdDiscovery.Serialization {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/discovery/2006/09/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/discovery/2006/09/19", IsNullable=false)]
    public class VendorExtension {
        /// <summary>
        /// This element's namespace differs from the root element's. The same holds for every
        /// property up to IPv4Address and Hostname.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
        public string HardwareAddress {
            get; set;
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
        public string UUID {
            get; set;
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
        public string IPv4Address {
            get; set;
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
        public string Hostname {
            get; set;
        }

        /// <summary>
        /// From DeviceId to AdapterType, the elements use a second child namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0")]
        public string DeviceId {
            get; set;
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0")]
        public string SerialNumber {
            get; set;
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0")]
        public string Services {
            get; set;
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0")]
        public string AdapterType {
            get; set;
        }

        /// <summary>
        /// Expects a wrapper IPv6Addresses element holding one IPv6Address element per address, so
        /// two addresses yield a two-item array. When the wrapper element is missing, the property
        /// stays null.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
        [System.Xml.Serialization.XmlArrayItemAttribute("IPv6Address")]
        public IPv6AddressesIPv6Address[] IPv6Addresses {
            get; set;
        }

        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
        public DeviceIdentification DeviceIdentification {
            get; set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
    public class IPv6AddressesIPv6Address {
        /// <summary>
        /// The element's text content becomes Value, so an IPv6Address element holding "fe80::1"
        /// gives Value "fe80::1".
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get; set;
        }
    }

    /// <summary>
    /// Usable as a child of VendorExtension or deserialized on its own as a root element.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0", IsNullable=false)]
    public class DeviceIdentification {

        public string MakeAndModel {
            get; set;
        }

        public string MakeAndModelBase {
            get; set;
        }
    }
}
