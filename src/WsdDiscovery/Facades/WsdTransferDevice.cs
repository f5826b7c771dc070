/*
 * Represents a network device reached over SOAP and fills its descriptive properties and its
 * service endpoint table from a WS-Transfer Get metadata exchange. The constructor registers five
 * prefix-to-namespace pairs in Serns. GetMetadata sets Url to the first address in xaddrs, sends
 * the Get through SoapPost and walks the returned metadata sections, dispatching on each dialect
 * to read device details, model details or hosted services. Results accumulate in instance state,
 * and Dispose clears them.
 */
#region NameSpaceReference

using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.WsdDiscovery.Interfaces;
using IXVEVO.Libs.WsdDiscovery.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using envelope = IXVEVO.WsdDiscovery.Serialization;

#endregion NameSpaceReference

namespace Ixvevo.WsdDiscovery.Facades {
    public class WsdTransferDevice : WsdSoapBase, IWsdTransferDevice, IDisposable {
        #region Constructors

        public WsdTransferDevice(IWsdApiHelper apiHelper)
            : base(apiHelper) {
            // The prefixes are added once per instance, before any request can be built.
            Serns.Add("soap", "http://www.w3.org/2003/05/soap-envelope");
            Serns.Add("wsa", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
            Serns.Add("sca", "http://schemas.microsoft.com/windows/2006/08/wdp/scan");
            Serns.Add("wsdp", "http://schemas.xmlsoap.org/ws/2006/02/devprof");
            Serns.Add("mex", "http://schemas.xmlsoap.org/ws/2004/09/mex");
        }
        #endregion Constructors

        #region Member variables

        /// <summary>
        /// One identifier per instance, reused as the From address of every request it sends, while
        /// each request still gets its own MessageID.
        /// </summary>
        private string _from = "urn:uuid:" + Guid.NewGuid().ToString();
        /// <summary>
        /// Keyed by a hosted service's Types text, holding that service's first endpoint address.
        /// It is never cleared between GetMetadata calls, so earlier entries remain unless a later
        /// call writes the same key.
        /// </summary>
        private Dictionary<string, string> _endpoints = new Dictionary<string, string>();

        #endregion Member variables

        #region Public methods

        public string FirmwareVersion { get; set; }

        public string FriendlyName { get; set; }

        public string SerialNumber { get; set; }

        public string ProductNumber { get; set; }

        public string Address { get; set; }

        public string ModelName { get; set; }

        public string Manufacturer { get; set; }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by a caller show up in this
        /// instance.
        /// </summary>
        public Dictionary<string, string> Endpoints {
            get { return _endpoints; }
        }
        #endregion Public methods
        
        #region Dispose 
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }
        /// <summary>
        /// The _disposed flag makes repeated calls no-ops; a false disposing argument only marks
        /// the object disposed without touching the properties.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {

                    FirmwareVersion = null;
                    FriendlyName = null;
                    SerialNumber = null;
                    ProductNumber = null;
                    Address = null;
                    ModelName = null;
                    Manufacturer = null;
                    this.Endpoints.Clear();
                }
                _disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Returns false only when an exception is caught, either around the whole exchange or
        /// inside one section. A null response or a status other than 200 skips parsing and still
        /// returns true.
        /// </summary>
        public async Task<bool> GetMetadata(string endpointAddress, string xaddrs)
        {
            LoggerUtil.LogInfo("WsdTransferDevice::GetMetadata", "GetMetadata");
            bool bStat = true;

            // xaddrs is split on single spaces. A null xaddrs throws here, outside the try, so the
            // exception reaches the caller instead of becoming false.
            string[] addresses = xaddrs.Split(' ');
            if (addresses.Length > 0)
            {
                // Use first URL for the GET request
                Url = addresses[0];
                // Only the host part is kept, without scheme, port or path. A leading space in
                // xaddrs makes the first entry empty, and new Uri then throws outside the try.
                Address = new Uri(Url).Host;

                envelope.Envelope soap = new envelope.Envelope();
                soap.body = new envelope.Body();
                soap.header = new envelope.Header();
                soap.header.To = endpointAddress;
                soap.header.MessageID = "urn:uuid:" + Guid.NewGuid().ToString();
                soap.header.From = new envelope.From();
                soap.header.From.Address = this._from;
                soap.header.ReplyTo = new envelope.ReplyTo();
                soap.header.ReplyTo.Address = "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous";
                // The envelope carries only addressing headers and an empty body. To is the
                // device's endpoint address, not the URL posted to, and replies go to the
                // anonymous role.
                soap.header.Action = "http://schemas.xmlsoap.org/ws/2004/09/transfer/Get";

                try
                {
                    // The timeout is ApiHelper.StandardTimeout read as milliseconds; the using
                    // disposes the response whether parsing succeeds or throws.
                    using (IWindowsHttpResponseMessage resp = await SoapPost(soap, TimeSpan.FromMilliseconds(ApiHelper.StandardTimeout)))
                    {
                        if (resp != null && resp.StatusCode == 200)
                        {
                            envelope.Envelope respEnvelope = await DeserializeResponseEnvelope(resp);
                            if ((respEnvelope.body.MetadataType != null) && (respEnvelope.body.MetadataType.MetadataSection != null))
                            {
                                foreach (MetadataSection section in respEnvelope.body.MetadataType.MetadataSection)
                                {
                                    if (section.Item != null && section.Item.Length > 0)
                                    {
                                        // A failure in one section sets bStat to false, but the
                                        // loop moves on, so later sections can still fill
                                        // properties and endpoints.
                                        try
                                        {
                                            // Only the first item of a section is parsed; its text
                                            // is re-read as UTF-8 bytes into a stream for
                                            // XmlSerializer.
                                            byte[] data = Encoding.UTF8.GetBytes(section.Item[0].ToString());
                                            using (var ms = new MemoryStream(data))
                                            {
                                                // Dialects are matched by exact ordinal string
                                                // comparison; a section with any other dialect is
                                                // read into memory and then ignored.
                                                if (section.Dialect == "http://schemas.xmlsoap.org/ws/2006/02/devprof/ThisDevice")
                                                {
                                                    XmlSerializer serializer = new XmlSerializer(typeof(ThisDeviceType));
                                                    ThisDeviceType tag = serializer.Deserialize(ms) as ThisDeviceType;
                                                    if (tag != null)
                                                    {
                                                        // string.Format with a single argument treats the
                                                        // value as a format string. A doubled brace
                                                        // collapses to one, a lone brace throws
                                                        // FormatException, and a null value throws
                                                        // ArgumentNullException; all of these are caught per
                                                        // section.
                                                        FirmwareVersion = string.Format(tag.FirmwareVersion);
                                                        SerialNumber = string.Format(tag.SerialNumber);
                                                        // Properties are assigned one by one, so a failure
                                                        // here leaves FirmwareVersion and SerialNumber
                                                        // already updated.
                                                        FriendlyName = string.Format(tag.FriendlyName[0].Value);
                                                    }
                                                }
                                                else if (section.Dialect == "http://schemas.xmlsoap.org/ws/2006/02/devprof/ThisModel")
                                                {
                                                    XmlSerializer serializer = new XmlSerializer(typeof(ThisModelType));
                                                    ThisModelType tm = serializer.Deserialize(ms) as ThisModelType;
                                                    if (tm != null)
                                                    {
                                                        ModelName = string.Format(tm.ModelName[0].Value);
                                                        Manufacturer = string.Format(tm.Manufacturer[0].Value);
                                                        // ModelNumber is copied directly, without
                                                        // string.Format, so a null passes through as null.
                                                        ProductNumber = tm.ModelNumber;
                                                    }
                                                }
                                                else if (section.Dialect == "http://schemas.xmlsoap.org/ws/2006/02/devprof/Relationship")
                                                {
                                                    XmlSerializer serializer = new XmlSerializer(typeof(Relationship));
                                                    Relationship relns = serializer.Deserialize(ms) as Relationship;
                                                    // Each element in Any is converted to text and
                                                    // deserialized on its own as a hosted service
                                                    // description.
                                                    if (relns != null && relns.Any != null)
                                                    {
                                                        foreach (var item in relns.Any)
                                                        {
                                                            data = Encoding.UTF8.GetBytes(item.ToString());

                                                            using (var serviceStream = new MemoryStream(data))
                                                            {
                                                                XmlSerializer serviceSerializer = new XmlSerializer(typeof(HostServiceType));
                                                                HostServiceType serviceType = serviceSerializer.Deserialize(serviceStream) as HostServiceType;

                                                                if (serviceType != null && serviceType.EndpointReference != null && serviceType.EndpointReference.Length > 0)
                                                                {
                                                                    // With the indexer, a repeated Types value
                                                                    // overwrites the earlier address, so the last hosted
                                                                    // service listed wins. A null Types makes the
                                                                    // Dictionary throw; that is caught per section, and
                                                                    // the remaining items of the section are skipped.
                                                                    this._endpoints[serviceType.Types] = serviceType.EndpointReference[0].Address.Value;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            bStat = false;// for handling the Ex "System.InvalidOperationException: The string to be encoded contains invalid Unicode characters.

                                            LoggerUtil.LogInfo("WsdTransferDevice::GetMetadata exception : " + exp.Message, "GetMetadata");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    bStat = false;// for handling the Ex "System.InvalidOperationException: The string to be encoded contains invalid Unicode characters.

                    LoggerUtil.LogInfo("WsdTransferDevice::GetMetadata exception : " + exp.Message, "GetMetadata");
                }
            }

            return bStat;
        }
    }
}
