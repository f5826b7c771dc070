using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;

namespace IXVEVO.Libs.WsdDiscovery.Serialization
{
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [XmlRootAttribute("ThisModel", Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable = false)]
    public class ThisModelType
    {

        [XmlElementAttribute("Manufacturer")]
        public LocalizedStringType[] Manufacturer;

        [XmlElementAttribute(DataType = "anyURI")]
        public string ManufacturerUrl;

        [XmlElementAttribute("ModelName")]
        public LocalizedStringType[] ModelName;

        public string ModelNumber;

        [XmlElementAttribute(DataType = "anyURI")]
        public string ModelUrl;

        [XmlElementAttribute(DataType = "anyURI")]
        public string PresentationUrl;

        [XmlAnyElement]
        public XElement[] Any;
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    public class LocalizedStringType
    {

        [XmlTextAttribute()]
        public string Value;
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [XmlRootAttribute("ThisDevice", Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable = false)]
    public class ThisDeviceType
    {

        [XmlElementAttribute("FriendlyName")]
        public LocalizedStringType[] FriendlyName;

        public string FirmwareVersion;

        public string SerialNumber;

        [XmlAnyElement]
        public XElement[] Any;
    }

    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [XmlRootAttribute("Hosted", Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable = false)]
    public class HostServiceType
    {

        [XmlElementAttribute("EndpointReference", Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReferenceType[] EndpointReference;

        public string Types;

        [XmlElementAttribute(DataType = "anyURI")]
        public string ServiceId;

        [XmlAnyElement]
        public XElement[] Any;
    }
    
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class ServiceNameType
    {

        private string portNameField;

        private XmlQualifiedName valueField;

        [XmlAttributeAttribute(DataType = "NCName")]
        public string PortName
        {
            get
            {
                return this.portNameField;
            }
            set
            {
                this.portNameField = value;
            }
        }

        [XmlTextAttribute()]
        public XmlQualifiedName Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class AttributedQName
    {

        private XmlQualifiedName valueField;

        [XmlTextAttribute()]
        public XmlQualifiedName Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class ReferenceParametersType
    {
        private XElement[] anyField;

        [XmlAnyElement()]
        public XElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
    public class ReferencePropertiesType
    {
        private XElement[] anyField;

        [XmlAnyElement()]
        public XElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
    [XmlRootAttribute("Sig", Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery", IsNullable = false)]
    public class SigType
    {
        private XElement[] anyField;

        private string schemeField;

        private byte[] keyIdField;

        private string refsField;

        private byte[] sigField;

        [XmlAnyElement()]
        public XElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        [XmlAttributeAttribute(DataType = "anyURI")]
        public string Scheme
        {
            get
            {
                return this.schemeField;
            }
            set
            {
                this.schemeField = value;
            }
        }

        [XmlAttributeAttribute(DataType = "base64Binary")]
        public byte[] KeyId
        {
            get
            {
                return this.keyIdField;
            }
            set
            {
                this.keyIdField = value;
            }
        }

        [XmlAttributeAttribute(DataType = "IDREFS")]
        public string Refs
        {
            get
            {
                return this.refsField;
            }
            set
            {
                this.refsField = value;
            }
        }

        [XmlAttributeAttribute(DataType = "base64Binary")]
        public byte[] Sig
        {
            get
            {
                return this.sigField;
            }
            set
            {
                this.sigField = value;
            }
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [XmlRootAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable = false)]
    public class Relationship {
        [XmlAnyElement()]
        public XElement[] Any;

        [XmlAttributeAttribute()]
        public string Type;
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof")]
    [XmlRootAttribute("Profile", Namespace = "http://schemas.xmlsoap.org/ws/2006/02/devprof", IsNullable = false)]
    public class AssertionType {
    }
}

namespace IXVEVO.Libs.WsdDiscovery.Serialization
{
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex")]
    [XmlRootAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex", IsNullable = false)]
    public class GetMetadata
    {
        [XmlElementAttribute(DataType = "anyURI")]
        public string Dialect;

        [XmlElementAttribute(DataType = "anyURI")]
        public string Identifier;
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex")]
    [XmlRootAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex", IsNullable = false)]
    public class Metadata
    {

        [XmlElementAttribute("MetadataSection")]
        public MetadataSection[] MetadataSection;
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex")]
    [XmlRootAttribute(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/mex", IsNullable = false)]
    public class MetadataSection
    {
        [XmlAnyElementAttribute()]
        public System.Xml.Linq.XElement[] Item;
        [XmlAttributeAttribute(DataType = "anyURI")]
        public string Dialect;

        [XmlAttributeAttribute(DataType = "anyURI")]
        public string Identifier;
    }
}
