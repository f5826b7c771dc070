/*
 * Reads a printer's model name, serial and product numbers, and network addresses by fetching XML
 * resources over HTTPS from the device's IP and querying them with LINQ to XML. Every public
 * reader except the address-list reader first asks HttpUtil.IsLedmUriSupported whether the
 * product-config resource exists, then fetches and parses it. Failures are logged and become empty
 * strings, false or null instead of exceptions. Address discovery walks from the adapter list to
 * each adapter's protocols resource, and falls back to each adapter's active profiles only when no
 * protocol yields an address. The only shared state is constant namespace and name strings, and no
 * results are cached between calls.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using Ixvevo.PrintScanDoctor.Issues.Common;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal class XmlUtil
    {
        /// <summary>
        /// Namespaces are written in {namespace} form so that prefix + local name converts
        /// implicitly to an XName; if a prefix is wrong, Descendants and Elements silently match
        /// nothing instead of failing.
        /// </summary>
        private const string dd = "{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}";
        private const string io = "{http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30}";
        private const string map = "{http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27}";

        /// <summary>
        /// These also serve as element-name fragments (ipType + ADDRESS, ipType + NETWORK), so
        /// changing their text changes which elements are found.
        /// </summary>
        private const string ipv4 = "IPv4";
        private const string ipv6 = "IPv6";
        /// <summary>
        /// These are compared against the lower-cased adapter name in ParseResourceUri, so they
        /// must stay lower case to ever match.
        /// </summary>
        private const string eth0 = "eth0";
        private const string wifi0 = "wifi0";
        private const string hardwareConfig = "HardwareConfig";
        /// <summary>
        /// ethernet is compared after lower-casing, but wifiEmbedded and wifiAccessory are compared
        /// exactly, so their casing must match the device text.
        /// </summary>
        private const string ethernet = "ethernet";
        private const string wifiEmbedded = "wifiEmbedded";
        private const string wifiAccessory = "wifiAccessory";

        /// <summary>
        /// Returns the first IPv6Address value starting with the link-local prefix fe80, formatted
        /// by CommonUtil.GetFormattedIpv6Address. It returns an empty string when none matches or
        /// when the fetch or parse throws.
        /// </summary>
        private static string ReadIpV6LinkLocalAddress(string protocolURI)
        {
            LoggerUtil.LogEntry($"protocolURI={protocolURI}");
            string ipV6Address = "";
            try
            {
                var xml = HttpUtil.ReadXmlData(protocolURI);
                // The fetched string is re-encoded to UTF-8 bytes so that XElement.Load can read
                // it from a stream; ReadXmlData repeats the same sequence.
                var byteArray = Encoding.UTF8.GetBytes(xml);
                var stream = new System.IO.MemoryStream(byteArray);
                var elements = XElement.Load(stream);
                var ipV6Addresses = from d in elements.Descendants(dd + "IPv6Address")
                                    select d;
                foreach (var ipV6AddressNode in ipV6Addresses)
                {
                    // For example, FE80::1 lowers to fe80::1 and matches, while any address not
                    // starting with fe80 is skipped; break keeps the first match in document
                    // order.
                    if (ipV6AddressNode.Value.ToLower().StartsWith("fe80"))
                    {
                        ipV6Address = CommonUtil.GetFormattedIpv6Address(ipV6AddressNode.Value);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ipV6Address = "";
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit($"ipV6Address={ipV6Address}");
            return ipV6Address;
        }

        /// <summary>
        /// Returns the text of the first MakeAndModelBase element, or an empty string when the IP
        /// is null or empty, when the resource is unsupported, or when the fetch fails. A missing
        /// element makes First() throw, and the catch also turns that into an empty string.
        /// </summary>
        internal static string ReadModelNameFromDevice(string ipAddress)
        {
            LoggerUtil.LogEntry($"ipAddress={ipAddress}");
            string modelName = "";
            if (string.IsNullOrEmpty(ipAddress))
            {
                return modelName;
            }
            if (HttpUtil.IsLedmUriSupported(ipAddress, Constants.PRODUCT_CONFIG_DYN_URI))
            {
                string uri = "https://" + ipAddress + Constants.PRODUCT_CONFIG_DYN_URI;
                try
                {
                    var xml = HttpUtil.ReadXmlData(uri);
                    var byteArray = Encoding.UTF8.GetBytes(xml);
                    var stream = new System.IO.MemoryStream(byteArray);
                    var elements = XElement.Load(stream);
                    var makeAndModelBases = from d in elements.Descendants(dd + "MakeAndModelBase")
                                            select d;
                    modelName = makeAndModelBases.First().Value;
                }
                catch (Exception ex)
                {
                    modelName = "";
                    LoggerUtil.LogException(ex, "");
                }
            }
            LoggerUtil.LogExit($"modelName={modelName}");
            return modelName;
        }

        /// <summary>
        /// Every failure path of ReadModelNameFromDevice hands an empty string to
        /// ExtractModelNumber, so the result for an unreachable device is whatever that helper
        /// makes of empty input.
        /// </summary>
        internal static string ReadModelNumberFromDevice(string ipAddress)
        {
            return Utils.CommonUtil.ExtractModelNumber(ReadModelNameFromDevice(ipAddress));
        }

        /// <summary>
        /// Gets the ipv6 link local address from the printer
        /// </summary>
        /// <param name="deviceIpAddress"></param>
        /// <returns></returns> 
        internal static string GetIpV6LinkLocalAddress(string deviceIpAddress)
        {
            LoggerUtil.LogEntry($"ipV4Address={deviceIpAddress}");
            string ipV6Address = "";
            if (string.IsNullOrEmpty(deviceIpAddress))
            {
                return ipV6Address;
            }
            try
            {
                // Support is probed with the product-config resource, not the adapters resource.
                // Adapters whose resource URI contains Eth or Wifi (case-sensitive) are tried in
                // order, and the first non-empty link-local address wins.
                if (HttpUtil.IsLedmUriSupported(deviceIpAddress, Constants.PRODUCT_CONFIG_DYN_URI))
                {
                    var uri = "https://" + deviceIpAddress + Constants.IO_MGMT + "/Adapters";
                    // This calls the private ReadXmlData, which returns null on failure;
                    // Descendants on that null throws, and the outer catch logs it and leaves the
                    // result empty.
                    var adapters = XmlUtil.ReadXmlData(uri).Descendants(dd + Constants.RESOURCE_URI);
                    foreach (var adapterUri in adapters)
                    {
                        if (adapterUri.Value.Contains("Eth") || adapterUri.Value.Contains("Wifi"))
                        {
                            uri = "https://" + deviceIpAddress + adapterUri.Value + Constants.PROTOCOLS;
                            ipV6Address = ReadIpV6LinkLocalAddress(uri);
                            if (!string.IsNullOrEmpty(ipV6Address))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit($"ipV6Address={ipV6Address}");
            return ipV6Address;
        }

        /// <summary>
        /// Method to retrieve serial number and product number of the printer
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="serialNumber"></param>
        /// <param name="productNumber"></param>
        /// <returns></returns>
        internal static bool ReadSerialNumberAndProductNumberFromDevice(string ipAddress, out string serialNumber, out string productNumber)
        {
            // Both out values start empty so that every early return or failure leaves them
            // defined. The method returns true only when both elements were found.
            LoggerUtil.LogEntry($"ipAddress={ipAddress}");
            serialNumber = string.Empty;
            productNumber = string.Empty;
            bool returnStatus = false;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return returnStatus;
            }

            // The outer try covers the support probe; the inner try covers fetch and parse, and it
            // is the part that resets the outputs.
            try
            {
                if (HttpUtil.IsLedmUriSupported(ipAddress, Constants.PRODUCT_CONFIG_DYN_URI))
                {
                    string uri = "https://" + ipAddress + Constants.PRODUCT_CONFIG_DYN_URI;

                    try
                    {
                        var xml = HttpUtil.ReadXmlData(uri);
                        var byteArray = Encoding.UTF8.GetBytes(xml);
                        var stream = new System.IO.MemoryStream(byteArray);
                        var elements = XElement.Load(stream);
                        var serialNumbers = from d in elements.Descendants(dd + "SerialNumber")
                                            select d;
                        var productNumbers = from d in elements.Descendants(dd + "ProductNumber")
                                             select d;

                        // If ProductNumber is missing, First() throws after serialNumber was
                        // already set, and the catch clears both, so a caller never gets one value
                        // without the other.
                        serialNumber = serialNumbers.First().Value;
                        productNumber = productNumbers.First().Value;
                        returnStatus = true;
                    }
                    catch (Exception ex)
                    {
                        serialNumber = string.Empty;
                        productNumber = string.Empty;
                        returnStatus = false;
                        LoggerUtil.LogException(ex, "");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }

            LoggerUtil.LogExit($"serialNumber={serialNumber},productNumber={productNumber}");
            return returnStatus;
        }

        /// <summary>
        /// Method to retrieve product number from Printer
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        internal static string ReadProductNumberFromDevice(string ipAddress)
        {
            // Uses the same product-config lookup but reads only the first ProductNumber element.
            // Any fetch or parse failure yields an empty string and logs the IP.
            LoggerUtil.LogEntry($"ipAddress={ipAddress}");
            string productNumber = string.Empty;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return productNumber;
            }
            try
            {
                if (HttpUtil.IsLedmUriSupported(ipAddress, Constants.PRODUCT_CONFIG_DYN_URI))
                {
                    string uri = "https://" + ipAddress + Constants.PRODUCT_CONFIG_DYN_URI;
                    try
                    {
                        var xml = HttpUtil.ReadXmlData(uri);
                        var byteArray = Encoding.UTF8.GetBytes(xml);
                        var stream = new System.IO.MemoryStream(byteArray);
                        var elements = XElement.Load(stream);
                        var productNumbers = from d in elements.Descendants(dd + "ProductNumber")
                                             select d;
                        productNumber = productNumbers.First().Value;
                    }
                    catch (Exception ex)
                    {
                        productNumber = string.Empty;
                        LoggerUtil.LogInfo("Unable to retrieve Product number for ipAddress=" + ipAddress);
                        LoggerUtil.LogException(ex, "");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit($"productNumber={productNumber}");
            return productNumber;
        }

        /// <summary>
        /// Retrieves list of ip4 and ipv6 addresses from the printer
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns> 
        internal static List<string> GetIPAddressesFromLEDM(string ipAddress)
        {
            // Returns null, not an empty list, when the IP is null or empty or the adapter XML
            // cannot be fetched. Once the adapter XML parses, the result is a list, possibly
            // empty.
            LoggerUtil.LogEntry($"ipAddress={ipAddress}");
            List<string> ipAddressList = null;
            if (string.IsNullOrEmpty(ipAddress))
            {
                return ipAddressList;
            }
            try
            {
                // No support probe runs here; a failed fetch makes ReadXmlData return null, so the
                // method returns null.
                var uri = "https://" + ipAddress + "/IoMgmt/Adapters";
                XElement adapters = ReadXmlData(uri);
                if (adapters != null)
                {
                    IEnumerable<XElement> adapterList = from el in adapters.Elements(io + "Adapter")
                                                        select el;
                    ipAddressList = new List<string>();

                    if (adapterList != null)
                    {
                        // First pass: addresses from every qualifying adapter's protocols resource
                        // are concatenated in adapter order, with IPv4 before IPv6 within each
                        // protocol.
                        foreach (XElement adapter in adapterList)
                        {
                            // ParseResourceUri throws when an adapter lacks the expected name or
                            // port-type element. That exception exits through the outer catch,
                            // which returns the addresses gathered so far and skips the fallback.
                            string adapterResourceUri = ParseResourceUri(adapter);
                            if (!string.IsNullOrEmpty(adapterResourceUri))
                            {
                                adapterResourceUri += Constants.PROTOCOLS;   //"/Protocols"
                                List<string> ipList = GetIPFromProtocol(ipAddress, adapterResourceUri);
                                if (ipList?.Count > 0)
                                {
                                    ipAddressList.AddRange(ipList);
                                }
                            }
                        }
                    }
                    // The fallback runs only when the protocol pass found nothing. For example,
                    // with two adapters whose protocols report no enabled family, the list is
                    // still empty, so both adapters' active profiles are read instead.
                    if (ipAddressList?.Count == 0 && adapterList != null)
                    {
                        foreach (XElement adapter in adapterList)
                        {
                            string adapterResourceUri = ParseResourceUri(adapter);
                            if (!string.IsNullOrEmpty(adapterResourceUri))
                            {
                                adapterResourceUri += Constants.PROFILES_ACTIVE;
                                List<string> ipList = GetIPFromActiveProfiles(ipAddress, adapterResourceUri);
                                if (ipList?.Count > 0)
                                {
                                    ipAddressList.AddRange(ipList);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit();
            return ipAddressList;
        }

        /// <summary>
        /// Returns an adapter's resource path only for an adapter named eth0 or wifi0 (any case)
        /// whose port type qualifies; otherwise it returns an empty string, which callers skip. A
        /// missing name, port-type or resource-URI element makes .Value throw on null, and nothing
        /// in this method catches it.
        /// </summary>
        private static string ParseResourceUri(XElement adapter)
        {
            LoggerUtil.LogEntry();
            string resourceUri = string.Empty;
            var adapterName = adapter
                   .Descendants(io + hardwareConfig)
                   .Descendants(dd + Constants.NAME).FirstOrDefault().Value;
            LoggerUtil.LogInfo("hwdName=" + adapterName);
            if (adapterName.ToLower().Equals(eth0) || adapterName.ToLower().Equals(wifi0))
            {
                var deviceConnectivityPortType = adapter
                                    .Descendants(io + hardwareConfig)
                                    .Descendants(dd + Constants.DEVICE_CONNECTIVITY_PORT_TYPE).FirstOrDefault().Value;
                LoggerUtil.LogInfo("DeviceConnectivityPortType=" + deviceConnectivityPortType);
                if (deviceConnectivityPortType.ToLower().Equals(ethernet)
                    || deviceConnectivityPortType.Equals(wifiEmbedded) || deviceConnectivityPortType.Equals(wifiAccessory))
                {
                    // The path is the first resource-URI descendant under the resource node and
                    // link elements named by Constants, so it is read from the resource-map
                    // namespace chain.
                    resourceUri = adapter.Descendants(map
                        + Constants.RESOURCE_NODE).Descendants(map
                        + Constants.RESOURCE_LINK).Descendants(dd
                        + Constants.RESOURCE_URI).FirstOrDefault().Value;
                    LoggerUtil.LogInfo("Uri for " + deviceConnectivityPortType + " type is resourceUri=" + resourceUri);
                }
            }
            LoggerUtil.LogExit();
            return resourceUri;
        }

        private static List<string> GetIPFromProtocol(string ipAddress, string uri)
        {
            LoggerUtil.LogEntry($"ipAddress={ipAddress}, uri={uri}");
            List<string> ipList = null;
            try
            {
                var xmlUri = "https://" + ipAddress + uri;
                XElement protocols = ReadXmlData(xmlUri);
                if (protocols != null)
                {
                    IEnumerable<XElement> ipProtocols = from el in protocols.Elements(io + Constants.PROTOCOL)
                                                        select el;
                    if (ipProtocols != null)
                    {
                        ipList = new List<string>();
                        foreach (XElement ipProtocol in ipProtocols)
                        {
                            // Each call catches its own failures, so a protocol with no IPv4 data
                            // still has its IPv6 part checked.
                            ReadIpFromProtocolElement(ipProtocol, ipList, ipv4);
                            ReadIpFromProtocolElement(ipProtocol, ipList, ipv6);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit();
            return ipList;
        }

        /// <summary>
        /// Mirrors GetIPFromProtocol over network-profile children, reading each family's address
        /// from its network element instead of from protocol address lists.
        /// </summary>
        private static List<string> GetIPFromActiveProfiles(string ipAddress, string uri)
        {
            LoggerUtil.LogEntry($"ipAddress={ipAddress}, uri={uri}");
            List<string> ipList = null;
            try
            {
                var xmlUri = "https://" + ipAddress + uri;
                XElement profiles = ReadXmlData(xmlUri);
                if (profiles != null)
                {
                    IEnumerable<XElement> networkProfiles = from el in profiles.Elements(io + Constants.NETWORK_PROFILE)
                                                        select el;
                    if (networkProfiles != null)
                    {
                        ipList = new List<string>();
                        foreach (XElement networkProfile in networkProfiles)
                        {
                            ReadIpFromProfileElement(networkProfile, ipList, ipv4);
                            ReadIpFromProfileElement(networkProfile, ipList, ipv6);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit();
            return ipList;
        }

        /// <summary>
        /// Reads the first ipType descendant as a status, and only the exact lower-case text
        /// enabled adds an address. The address is the first dictionary-namespace ipType + ADDRESS
        /// descendant under the ADDRESSES, ipType + ADDRESSES and ipType + ADDRESS chain, so each
        /// call adds at most one entry.
        /// </summary>
        private static void ReadIpFromProtocolElement(XElement xElement, List<string> ipList, string ipType)
        {
            LoggerUtil.LogEntry($"ipType={ipType}");
            try
            {
                // A missing status element makes .Value throw on null; the catch logs it and
                // nothing is added for this family.
                var status = xElement.Descendants(dd + ipType).FirstOrDefault().Value;
                if ("enabled" == status)
                {
                    IEnumerable<XElement> ipProtocol = from el in xElement.Elements(io + Constants.ADDRESSES).Elements(io + ipType + Constants.ADDRESSES)
                                                       .Elements(io + ipType + Constants.ADDRESS)
                                                       select el;
                    // If the status is enabled but no address element exists, .Value throws before
                    // Add, so null is never put into the list.
                    ipList.Add(ipProtocol.Descendants(dd + ipType + Constants.ADDRESS).FirstOrDefault().Value);
                    LoggerUtil.LogInfo($"Retrieved IP from protocol element is, ipAddress={ipProtocol}");
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// The status comes from the first ipType descendant inside the ipType + NETWORK elements.
        /// When it is enabled, the first IP_ADDRESS descendant across those elements is added;
        /// failures are logged and add nothing.
        /// </summary>
        private static void ReadIpFromProfileElement(XElement xElement, List<string> ipList, string ipType)
        {
            LoggerUtil.LogEntry($"ipType={ipType}");
            try
            {
                var status = xElement.Descendants(io + ipType + Constants.NETWORK).Descendants(dd + ipType).FirstOrDefault().Value;
                if ("enabled" == status)
                {
                    IEnumerable<XElement> ipNetworks = from el in xElement.Elements(io + ipType + Constants.NETWORK)
                                                       select el;
                    ipList.Add(ipNetworks.Descendants(dd + Constants.IP_ADDRESS).FirstOrDefault().Value);
                    LoggerUtil.LogInfo($"Retrieved IP from profile element is, ipAddress={ipNetworks}");
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// A shared fetch-and-parse helper that returns the parsed root element, or null when the
        /// HTTP read or the XML parse throws. Callers must check for null before querying the
        /// result.
        /// </summary>
        private static XElement ReadXmlData(string uri)
        {
            LoggerUtil.LogEntry($"uri={uri}");
            XElement xml = null;
            try
            {
                var xmlString = HttpUtil.ReadXmlData(uri);
                var byteArray = Encoding.UTF8.GetBytes(xmlString);
                var stream = new System.IO.MemoryStream(byteArray);
                xml = XElement.Load(stream);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }
            LoggerUtil.LogExit();
            return xml;
        }
    }
}
