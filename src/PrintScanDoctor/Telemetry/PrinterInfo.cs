using System;
using System.Linq;
using System.Xml.Linq;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.DataCollection
{
    /// <summary>
    /// A network printer's details for telemetry, read once from its LEDM pages over HTTPS when the
    /// object is made. A page that cannot be read leaves its values empty ("" or 0); nothing is thrown.
    /// </summary>
    public class PrinterInfo
    {
        private const string ProductConfigDynUri = "/DevMgmt/ProductConfigDyn.xml";
        private const string FirmwareUpdateDynUri = "/FirmwareUpdate/FirmwareUpdateDyn.xml";
        private const string AdaptersUri = "/IoMgmt/Adapters";
        private const string ProtocolsUri = "/Protocols";
        private const string ActiveProfileUri = "/Profiles/Active";

        private const string dd = "{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}";
        private const string io = "{http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30}";
        private const string map = "{http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27}";
        private const string prdcfgdyn = "{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}";
        private const string fwudyn = "{http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12}";

        /// <summary>
        /// prdcfgdyn:ProductInformation of /DevMgmt/ProductConfigDyn.xml.
        /// </summary>
        private readonly XElement productInformation;
        /// <summary>
        /// fwudyn:Config of the fwudyn:FirmwareUpdate whose fwudyn:Class is webfwupdate.
        /// </summary>
        private readonly XElement webFwUpdateConfig;
        /// <summary>
        /// io:HardwareConfig of the io:Adapter the printer is connected through.
        /// </summary>
        private readonly XElement hardwareConfig;
        /// <summary>
        /// The adapter's &lt;resource URI&gt;/Protocols page.
        /// </summary>
        private readonly XElement protocols;
        /// <summary>
        /// io:NetworkProfile of the adapter's &lt;resource URI&gt;/Profiles/Active page.
        /// </summary>
        private readonly XElement networkProfile;

        public PrinterInfo(string ipAddress)
        {
            LoggerUtil.LogEntry("ipAddress=" + ipAddress);
            try
            {
                string host = ipAddress.Contains(":") ? CommonUtil.GetFormattedIpv6Address(ipAddress) : ipAddress;
                productInformation = ReadPage(host, ProductConfigDynUri)?.Descendants(prdcfgdyn + "ProductInformation").FirstOrDefault();
                webFwUpdateConfig = ReadPage(host, FirmwareUpdateDynUri)?.Descendants(fwudyn + "FirmwareUpdate")
                    .Where(update => update.Elements(fwudyn + "Class").Any(c => c.Value.Trim().ToLower() == "webfwupdate"))
                    .Elements(fwudyn + "Config").FirstOrDefault();

                // The adapter marked dd:ConnectionState "connected" is taken, else the first one.
                XElement[] adapters = ReadPage(host, AdaptersUri)?.Elements(io + "Adapter").ToArray() ?? new XElement[0];
                XElement adapter = adapters.FirstOrDefault(a => Value(a.Element(io + "HardwareConfig"), "ConnectionState") == "connected")
                    ?? adapters.FirstOrDefault();
                hardwareConfig = adapter?.Element(io + "HardwareConfig");
                string adapterUri = (string)adapter?.Descendants(map + "ResourceNode").Descendants(map + "ResourceLink")
                    .Descendants(dd + "ResourceURI").FirstOrDefault();
                if (!string.IsNullOrEmpty(adapterUri))
                {
                    protocols = ReadPage(host, adapterUri + ProtocolsUri);
                    networkProfile = ReadPage(host, adapterUri + ActiveProfileUri)?.Elements(io + "NetworkProfile").FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// ProductInformation/dd:Version/dd:Revision.
        /// </summary>
        public string GetFirmwareVersion()
        {
            return Value(productInformation?.Element(dd + "Version"), "Revision");
        }

        /// <summary>
        /// The adapter's io:HardwareConfig/dd:ConnectionState (connected or disconnected).
        /// </summary>
        public string GetConnectionState()
        {
            return Value(hardwareConfig, "ConnectionState");
        }

        /// <summary>
        /// "true" when the web firmware update's fwudyn:AutomaticUpdate is enabled, "false" when it is
        /// anything else, "" when it cannot be read.
        /// </summary>
        public string IsAutoFWUpdateEnabled()
        {
            string automaticUpdate = (string)webFwUpdateConfig?.Element(fwudyn + "AutomaticUpdate");
            return automaticUpdate == null ? string.Empty : (automaticUpdate.Trim().ToLower() == "enabled").ToString().ToLower();
        }

        /// <summary>
        /// "wifi" for a wifiEmbedded or wifiAccessory adapter, "ethernet" for any other, "" when unknown.
        /// </summary>
        public string GetPrinterConnectionType()
        {
            string portType = GetNetworkInterfaceType();
            return portType.Length == 0 ? string.Empty : portType.StartsWith("wifi", StringComparison.OrdinalIgnoreCase) ? "wifi" : "ethernet";
        }

        /// <summary>
        /// Active profile's io:WifiNetwork/dd:SSID.
        /// </summary>
        public string GetSSID()
        {
            return Value(networkProfile?.Element(io + "WifiNetwork"), "SSID");
        }

        /// <summary>
        /// Active profile's io:WifiNetwork/dd:BSSID.
        /// </summary>
        public string GetBSSID()
        {
            return Value(networkProfile?.Element(io + "WifiNetwork"), "BSSID");
        }

        /// <summary>
        /// Active profile's io:WifiNetwork/dd:Channel.
        /// </summary>
        public int GetChannel()
        {
            int.TryParse(Value(networkProfile?.Element(io + "WifiNetwork"), "Channel"), out int channel);
            return channel;
        }

        /// <summary>
        /// Active profile's io:WifiNetwork/dd:FrequencyBand.
        /// </summary>
        public string GetFrequencyBand()
        {
            return Value(networkProfile?.Element(io + "WifiNetwork"), "FrequencyBand");
        }

        /// <summary>
        /// Active profile's io:WifiNetwork/dd:SignalStrength.
        /// </summary>
        public int GetSignalStrength()
        {
            int.TryParse(Value(networkProfile?.Element(io + "WifiNetwork"), "SignalStrength"), out int signalStrength);
            return signalStrength;
        }

        /// <summary>
        /// The adapter's io:HardwareConfig/dd:Name (eth0, wifi0, ...).
        /// </summary>
        public string GetNetworkInterfaceName()
        {
            return Value(hardwareConfig, "Name");
        }

        /// <summary>
        /// The adapter's io:HardwareConfig/dd:DeviceConnectivityPortType (ethernet, wifiEmbedded, wifiAccessory).
        /// </summary>
        public string GetNetworkInterfaceType()
        {
            return Value(hardwareConfig, "DeviceConnectivityPortType");
        }

        /// <summary>
        /// ProductInformation/dd:SerialNumber.
        /// </summary>
        public string GetSerialNumber()
        {
            return Value(productInformation, "SerialNumber");
        }

        /// <summary>
        /// Active profile's dd:HostName.
        /// </summary>
        public string GetHostName()
        {
            return Value(networkProfile, "HostName");
        }

        /// <summary>
        /// The first dd:IPv4 flag (enabled or disabled) under an io:Protocol of the adapter's Protocols page.
        /// </summary>
        public string CheckforIPV4EnabledStatus()
        {
            return (string)protocols?.Elements(io + "Protocol").Descendants(dd + "IPv4").FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// The first dd:IPv6 flag (enabled or disabled) under an io:Protocol of the adapter's Protocols page.
        /// </summary>
        public string CheckforIPV6EnabledStatus()
        {
            return (string)protocols?.Elements(io + "Protocol").Descendants(dd + "IPv6").FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Trimmed text of parent's dd:name child, "" when either is missing.
        /// </summary>
        private static string Value(XElement parent, string name)
        {
            return ((string)parent?.Element(dd + name))?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// GETs https://host+path through HttpUtil.ReadXmlData and parses it; null when that fails.
        /// </summary>
        private static XElement ReadPage(string host, string path)
        {
            XElement page = null;
            try
            {
                page = XElement.Parse(HttpUtil.ReadXmlData("https://" + host + path));
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            return page;
        }
    }
}
