// Stand-in for the elevated service behind the RPC endpoint: its commands that ask a printer (part of
// "PrintService"). Like the service, it reads the printer's LEDM pages over HTTPS, taking the
// printer's own certificate, and waits for its answer as long as the library does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// A printer that doesn't answer fails the serial/product number and IPv4 commands with
    /// PrinterNotReachable, and makes the LEDM check answer 0 (unknown).
    /// </summary>
    public static class PrinterQueries
    {
        private const uint LedmUnknown = 0;
        private const uint Ledm = 1;
        private const uint NotLedm = 2;

        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true
        });

        public static void AddCommands(Dictionary<uint, CommandHandler> commands)
        {
            commands[(uint)PrintCommands.GetPrinterSerialNumberAndProductNumber] = GetSerialAndProductNumber;
            commands[(uint)PrintCommands.GetPrinterIPAddress] = GetIpv4Address;
            commands[(uint)PrintCommands.CheckPrinterSupportsLedm] = CheckLedm;
        }

        /// <summary>
        /// https://&lt;address&gt;&lt;path&gt;; an IPv6 address goes in brackets, its zone escaped.
        /// </summary>
        private static Uri PageUri(string address, string path)
        {
            address = address.Trim('[', ']');
            if (IPAddress.TryParse(address, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetworkV6)
            {
                address = "[" + address.Replace("%", "%25") + "]";
            }
            return new Uri("https://" + address + path);
        }

        private static HttpResponseMessage Get(string address, string path)
        {
            try
            {
                return Http.GetAsync(PageUri(address, path)).GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new ServiceFault(PsdrServiceErrors.PrinterNotReachable, address);
            }
        }

        private static XDocument GetPage(string address, string path)
        {
            using (HttpResponseMessage response = Get(address, path))
            {
                response.EnsureSuccessStatusCode();
                return XDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }

        private static string Element(XContainer page, string localName)
        {
            return page.Descendants().FirstOrDefault(element => element.Name.LocalName == localName)?.Value;
        }

        private static string Address(string requestJson)
        {
            return (string)JObject.Parse(requestJson)[PsdrSDKConstants.IpAddressJsonName];
        }

        private static JToken GetSerialAndProductNumber(JObject machine, string requestJson, ref bool changed)
        {
            XDocument page = GetPage(Address(requestJson), "/DevMgmt/ProductConfigDyn.xml");
            return new JObject
            {
                [PsdrSDKConstants.SerialNumberJsonName] = Element(page, "SerialNumber"),
                [PsdrSDKConstants.ProductNumberJsonName] = Element(page, "ProductNumber")
            };
        }

        /// <summary>
        /// The first IPv4 address any adapter's protocols page reports; null when none does.
        /// </summary>
        private static JToken GetIpv4Address(JObject machine, string requestJson, ref bool changed)
        {
            string address = Address(requestJson);
            foreach (XElement resource in GetPage(address, "/IoMgmt/Adapters").Descendants().Where(element => element.Name.LocalName == "ResourceURI"))
            {
                string ipv4 = GetPage(address, resource.Value.Trim() + "/Protocols").Descendants()
                    .Where(element => element.Name.LocalName == "IPv4Address" && !element.HasElements)
                    .Select(element => element.Value.Trim())
                    .FirstOrDefault(value => IPAddress.TryParse(value, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4 != null)
                {
                    return ipv4;
                }
            }
            return JValue.CreateNull();
        }

        /// <summary>
        /// LEDM when the printer serves both its discovery tree and its product configuration,
        /// not LEDM when it answers without them.
        /// </summary>
        private static JToken CheckLedm(JObject machine, string requestJson, ref bool changed)
        {
            string address = Address(requestJson);
            try
            {
                using (HttpResponseMessage tree = Get(address, "/DevMgmt/DiscoveryTree.xml"))
                {
                    if (!tree.IsSuccessStatusCode)
                    {
                        return NotLedm;
                    }
                }
                using (HttpResponseMessage configuration = Get(address, "/DevMgmt/ProductConfigDyn.xml"))
                {
                    return configuration.IsSuccessStatusCode ? Ledm : NotLedm;
                }
            }
            catch (ServiceFault)
            {
                return LedmUnknown;
            }
        }
    }
}
