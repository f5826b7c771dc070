// Stands in for: the printers on the network and on USB, as stubs/network.json describes them (the file named by
// PSDR_NETWORK): who they are, and the state their LEDM pages show and their PUTs change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Stubs.Network
{
    /// <summary>
    /// The stand-in printer file; read again for every request, so a changed file shows at once.
    /// </summary>
    public class NetworkFile
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public List<NetworkPrinter> Printers { get; set; } = new List<NetworkPrinter>();

        public static NetworkFile Load(string path)
        {
            return JsonSerializer.Deserialize<NetworkFile>(File.ReadAllText(path), Options);
        }
    }

    /// <summary>
    /// One printer; a network printer answers on its loopback address, a USB printer (no address) on
    /// 127.0.0.1:UsbPort.
    /// </summary>
    public class NetworkPrinter
    {
        public string Address { get; set; }
        public string Ipv6 { get; set; }
        public string EndpointId { get; set; }
        public string HostName { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public int UsbPort { get; set; }
        /// <summary>
        /// True: the printer's USB replies say Connection: close (the pipe stays open).
        /// </summary>
        public bool UsbConnectionClose { get; set; }
        /// <summary>
        /// False: the printer serves no LEDM page (404).
        /// </summary>
        public bool Ledm { get; set; } = true;
        /// <summary>
        /// An empty password: none set; else a PUT needs Basic user:password.
        /// </summary>
        public string User { get; set; }
        public string Password { get; set; }
        public string BornOnDate { get; set; }
        public string Warranty { get; set; }
        public List<string> StatusCategories { get; set; } = new List<string>();
        public List<PrinterAlert> Alerts { get; set; } = new List<PrinterAlert>();
        public List<PrinterSupply> Supplies { get; set; } = new List<PrinterSupply>();
        public List<PrinterAdapter> Adapters { get; set; } = new List<PrinterAdapter>();
        /// <summary>
        /// The product actions manifest's entries, e.g. "/PowerCycle".
        /// </summary>
        public List<string> ProductActions { get; set; } = new List<string>();
        public PrinterFirmwareUpdate FirmwareUpdate { get; set; }
        /// <summary>
        /// What the PUTs did: the reset a ResetOnNextBoot PUT scheduled for the next power cycle, the
        /// last reset carried out ("all", "network" or the scheduled one) and the power cycles.
        /// </summary>
        public string ResetOnNextBoot { get; set; }
        public string LastReset { get; set; }
        public int PowerCycles { get; set; }
        public int DirtyPowerCycles { get; set; }
    }

    public class PrinterAlert
    {
        public string Id { get; set; }
        public string Severity { get; set; }
        public int Priority { get; set; }
    }

    public class PrinterSupply
    {
        /// <summary>
        /// dd:MarkerColor, e.g. "Black" or "CyanMagentaYellow".
        /// </summary>
        public string Color { get; set; }
        public int Level { get; set; }
        public string State { get; set; }
    }

    /// <summary>
    /// A network adapter (Name eth0 or wifi0); the Wi-Fi fields stay null for a wired one.
    /// </summary>
    public class PrinterAdapter
    {
        public string Name { get; set; }
        public string PortType { get; set; }
        public string ConnectionState { get; set; }
        public string Ipv4 { get; set; }
        public List<string> Ipv6 { get; set; } = new List<string>();
        public string HostName { get; set; }
        public string Ssid { get; set; }
        public string Bssid { get; set; }
        public int? Channel { get; set; }
        public string Band { get; set; }
        public int? Signal { get; set; }
    }

    /// <summary>
    /// The web firmware update's settings: enabled or disabled; a LockState other than null or "off" locks it.
    /// </summary>
    public class PrinterFirmwareUpdate
    {
        public string AutoCheck { get; set; }
        public string AutoUpdate { get; set; }
        public string LockState { get; set; }
    }
}
