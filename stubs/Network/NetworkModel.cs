// Stands in for: the printers on the network, as stubs/network.json describes them (the file named by PSDR_NETWORK).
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
    /// One printer; a network printer answers on its loopback address.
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
    }
}
