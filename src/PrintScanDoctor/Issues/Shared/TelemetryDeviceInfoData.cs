/*
 * Flat record of a printer's device and network details, covering model and identity strings,
 * firmware, discovery and printing protocol flags, IPv4 and IPv6 settings, and the wireless link.
 * Most values are strings, protocol flags and guest-network status are bools, radio figures are
 * ints, and onDate is a timestamp. The constructor sets all of them to defaults.
 */
using System;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    public class TelemetryDeviceInfoData
    {
        public string printerModelName { get; set; }
        public string printerFriendlyName { get; set; }
        public string printerSKUNumber { get; set; }
        public string printerUuid { get; set; }
        public string printerSerialNumber { get; set; }
        public string connectionState { get; set; }
        public string printerConnectionType { get; set; }
        public string networkInterfaceName { get; set; }
        public string networkInterfaceType { get; set; }
        /// <summary>
        /// Defaults to false, which cannot be told apart from a value that was read and really is
        /// false.
        /// </summary>
        public bool printerInGuestNetwork { get; set; }
        public string printerHostname { get; set; }
        public string fwVersion { get; set; }
        /// <summary>
        /// Stamped in the constructor with the current time converted to UTC. It records when the
        /// object was created, and a reused instance keeps its first time.
        /// </summary>
        public DateTime onDate { get; set; }
        public string isLatest { get; set; }
        public string isAutoFWUpdateEnabled { get; set; }
        /// <summary>
        /// These four protocol flags default to false, so an unread protocol looks the same as a
        /// disabled one.
        /// </summary>
        public bool mdns { get; set; }
        public bool wsd { get; set; }
        public bool ipp { get; set; }
        public bool ipps { get; set; }
        /// <summary>
        /// The enabled flags for IPv4 and IPv6 are text, not bools, and are empty until set.
        /// </summary>
        public string ipv4Enabled { get; set; }
        public string ipv4ConfigMethod { get; set; }
        public string ipv4Address { get; set; }
        public string ipv6Enabled { get; set; }
        public string ipv6ConfigMethod { get; set; }
        public string ipv6Address { get; set; }
        public string ssid { get; set; }
        public string associatedBssid { get; set; }
        public string routerModelname { get; set; }
        public string authentication { get; set; }
        /// <summary>
        /// Channel and signal figures default to 0 until filled.
        /// </summary>
        public int channel { get; set; }
        public string band { get; set; }
        public int signalQualityStrength { get; set; }
        public int signalQualityNoise { get; set; }
        public string ModelName { get; set; }

        /// <summary>
        /// Gives every string an empty value, every flag false and every number 0, and onDate the
        /// creation time.
        /// </summary>
        public TelemetryDeviceInfoData()
        {
            printerModelName = string.Empty;
            printerFriendlyName = string.Empty;
            printerSKUNumber = string.Empty;
            printerUuid = string.Empty;
            printerSerialNumber = string.Empty;
            connectionState = string.Empty;
            printerConnectionType = string.Empty;
            networkInterfaceName = string.Empty;
            networkInterfaceType = string.Empty;
            printerInGuestNetwork = false;
            printerHostname = string.Empty;
            fwVersion = string.Empty;
            onDate = DateTime.Now.ToUniversalTime();
            isLatest = string.Empty;
            isAutoFWUpdateEnabled = string.Empty;
            mdns = false;
            wsd = false;
            ipp = false;
            ipps = false;
            ipv4Enabled = string.Empty;
            ipv4ConfigMethod = string.Empty;
            ipv4Address = string.Empty;
            ipv6Enabled = string.Empty;
            ipv6ConfigMethod = string.Empty;
            ipv6Address = string.Empty;
            ssid = string.Empty;
            associatedBssid = string.Empty;
            routerModelname = string.Empty;
            authentication = string.Empty;
            channel = 0;
            band = string.Empty;
            signalQualityStrength = 0;
            signalQualityNoise = 0;
            ModelName = string.Empty;
        }
    }
}
