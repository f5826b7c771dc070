/*
 * XmlSerializer mapping for a SOAP 1.2 Fault, using the SOAP envelope namespace. It reads the
 * fault's Code values and Subcode values, the Reason text, and Detail as a plain string.
 */
namespace IXVEVO.WsdDiscovery.Serialization {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class SoapFault {

        public string Detail;
        
        /// <summary>
        /// XmlElement on an array maps each repeated Code element straight to an entry, with no
        /// wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        public SoapFaultCode[] Code;

        [System.Xml.Serialization.XmlElementAttribute("Reason")]
        public SoapFaultReason[] Reason;
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class SoapFaultCode {

        public string Value;

        /// <summary>
        /// One entry for each Subcode element directly inside this Code.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Subcode")]
        public SoapFaultCodeSubcode[] Subcode;

    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class SoapFaultCodeSubcode {

        public string Value;
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2003/05/soap-envelope")]
    public class SoapFaultReason {

        /// <summary>
        /// Reads the text of a Text child element of Reason. Attributes on that element are not
        /// mapped.
        /// </summary>
        public string Text;
    }
}
