// Stands in for: the WS-Discovery side of the network printers: the multicast Probe and Resolve on UDP 3702 (WS-Discovery
// 2005/04, replies unicast from the printer's address), the directed Probe over HTTP on port 80, and the WS-Transfer Get
// on the printer's XAddr, answered with its DPWS metadata (ThisModel, ThisDevice, Relationship).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Stubs.Network
{
    /// <summary>
    /// Answers WS-Discovery and WS-Transfer for every network printer of the file on its loopback address.
    /// </summary>
    public class WsdResponder
    {
        public const string DirectedProbePath = "/StableWSDiscoveryEndpoint/schemas-xmlsoap-org_ws_2005_04_discovery";
        public const string MetadataPath = "/wsd/device";

        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Wsa = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private static readonly XNamespace Wsd = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        private static readonly XNamespace Wsdp = "http://schemas.xmlsoap.org/ws/2006/02/devprof";
        private static readonly XNamespace Mex = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        private static readonly XNamespace Wprt = "http://schemas.microsoft.com/windows/2006/08/wdp/print";
        private static readonly XNamespace Hpd = "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19";
        private static readonly XNamespace Dict = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0";
        private static readonly XNamespace Pwg = "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0";
        private const string Anonymous = "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous";
        private const string ProbeAction = "http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe";
        private const string ResolveAction = "http://schemas.xmlsoap.org/ws/2005/04/discovery/Resolve";
        private const string GetAction = "http://schemas.xmlsoap.org/ws/2004/09/transfer/Get";
        private static readonly IPAddress Group = IPAddress.Parse("239.255.255.250");

        /// <summary>
        /// The types every printer offers; a Probe matches when it asks for none or only these.
        /// </summary>
        private static readonly XName[] PrinterTypes = { Wsdp + "Device", Wprt + "PrintDeviceType" };

        private readonly string _path;
        private readonly Dictionary<string, UdpClient> _senders = new Dictionary<string, UdpClient>();
        private readonly List<HttpServer> _servers = new List<HttpServer>();
        private UdpClient _multicast;
        private readonly long _instanceId = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private int _messageNumber;

        public WsdResponder(string networkFilePath)
        {
            _path = networkFilePath;
        }

        /// <summary>
        /// The printer's XAddr: where it answers the WS-Transfer Get.
        /// </summary>
        public static string XAddr(NetworkPrinter printer)
        {
            return "http://" + printer.Address + ":80" + MetadataPath;
        }

        /// <summary>
        /// WS-Discovery has a target service announce itself with Hello when it joins and with Bye
        /// when it leaves; this stub sends neither and is only found by Probe or Resolve.
        /// </summary>
        public void Start()
        {
            foreach (NetworkPrinter printer in NetworkFile.Load(_path).Printers.Where(p => !string.IsNullOrEmpty(p.Address)))
            {
                _senders[printer.Address] = Bind(new IPEndPoint(IPAddress.Parse(printer.Address), 3702));
                string address = printer.Address;
                var server = new HttpServer(new IPEndPoint(IPAddress.Parse(address), 80), request => Respond(request, address));
                server.Start();
                _servers.Add(server);
            }

            // Multicast is heard on loopback only, so nothing from off this machine reaches the stand-in.
            _multicast = Bind(new IPEndPoint(IPAddress.Any, 3702));
            _multicast.JoinMulticastGroup(Group, IPAddress.Loopback);
            _ = ServeMulticast();
        }

        public void Stop()
        {
            _multicast?.Dispose();
            foreach (UdpClient sender in _senders.Values)
            {
                sender.Dispose();
            }
            foreach (HttpServer server in _servers)
            {
                server.Stop();
            }
            _senders.Clear();
            _servers.Clear();
        }

        private static UdpClient Bind(IPEndPoint endPoint)
        {
            var client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(endPoint);
            return client;
        }

        private async Task ServeMulticast()
        {
            try
            {
                while (true)
                {
                    UdpReceiveResult datagram = await _multicast.ReceiveAsync();
                    XElement request = Parse(datagram.Buffer);
                    if (request == null)
                    {
                        continue;
                    }
                    foreach (NetworkPrinter printer in NetworkFile.Load(_path).Printers.Where(p => p.Address != null && _senders.ContainsKey(p.Address)))
                    {
                        XElement reply = Answer(request, printer);
                        if (reply != null)
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
                            // WS-Discovery has a target service wait a random interval of up to
                            // APP_MAX_DELAY before answering a multicast Probe; this stub replies
                            // at once.
                            await _senders[printer.Address].SendAsync(bytes, bytes.Length, datagram.RemoteEndPoint);
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// The directed Probe is answered on its own path and the WS-Transfer Get on the XAddr; any other
        /// request gets 400 with no body.
        /// </summary>
        private HttpReply Respond(HttpRequest http, string address)
        {
            XElement request = Parse(http.Body);
            NetworkPrinter printer = NetworkFile.Load(_path).Printers.FirstOrDefault(p => p.Address == address);
            string expected = http.Path == DirectedProbePath ? ProbeAction : http.Path == MetadataPath ? GetAction : null;
            XElement reply = request != null && printer != null && Action(request) == expected ? Answer(request, printer) : null;
            return reply == null ? new HttpReply { Status = 400 } : new HttpReply
            {
                ContentType = "application/soap+xml; charset=utf-8",
                Body = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting))
            };
        }

        private static XElement Parse(byte[] data)
        {
            try
            {
                XElement envelope = XElement.Parse(Encoding.UTF8.GetString(data));
                return envelope.Name == Soap + "Envelope" ? envelope : null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private static XElement Header(XElement envelope, string name)
        {
            return envelope.Element(Soap + "Header")?.Element(Wsa + name);
        }

        private static string Action(XElement envelope)
        {
            return Header(envelope, "Action")?.Value.Trim();
        }

        /// <summary>
        /// The printer's reply to a Probe, a Resolve or a WS-Transfer Get, or null when the request does
        /// not concern it.
        /// </summary>
        private XElement Answer(XElement request, NetworkPrinter printer)
        {
            XElement body = request.Element(Soap + "Body");
            switch (Action(request))
            {
                case ProbeAction:
                    XElement types = body?.Element(Wsd + "Probe")?.Element(Wsd + "Types");
                    // Only Types are matched; a Probe's Scopes are ignored here, unlike
                    // WS-Discovery, where a Probe matches only when its scopes match too.
                    if (types == null || types.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).All(t => PrinterTypes.Contains(QName(types, t))))
                    {
                        return Reply(request, Wsd.NamespaceName + "/ProbeMatches", true,
                            new XElement(Wsd + "ProbeMatches", Match("ProbeMatch", printer)));
                    }
                    return null;
                case ResolveAction:
                    string id = body?.Element(Wsd + "Resolve")?.Element(Wsa + "EndpointReference")?.Element(Wsa + "Address")?.Value.Trim();
                    return id != printer.EndpointId ? null : Reply(request, Wsd.NamespaceName + "/ResolveMatches", true,
                        new XElement(Wsd + "ResolveMatches", Match("ResolveMatch", printer)));
                case GetAction:
                    return Header(request, "To")?.Value.Trim() != printer.EndpointId ? null : Reply(request, "http://schemas.xmlsoap.org/ws/2004/09/transfer/GetResponse", false,
                        new XElement(Mex + "Metadata",
                            Section("ThisModel", new XElement(Wsdp + "ThisModel",
                                new XElement(Wsdp + "Manufacturer", printer.Manufacturer),
                                new XElement(Wsdp + "ModelName", printer.Model),
                                new XElement(Wsdp + "ModelNumber", printer.ProductNumber))),
                            Section("ThisDevice", new XElement(Wsdp + "ThisDevice",
                                new XElement(Wsdp + "FriendlyName", printer.FriendlyName),
                                new XElement(Wsdp + "FirmwareVersion", printer.FirmwareVersion),
                                new XElement(Wsdp + "SerialNumber", printer.SerialNumber))),
                            Section("Relationship", new XElement(Wsdp + "Relationship",
                                new XAttribute("Type", Wsdp.NamespaceName + "/host"),
                                new XElement(Wsdp + "Hosted",
                                    new XElement(Wsa + "EndpointReference", new XElement(Wsa + "Address", "http://" + printer.Address + ":80/wsd/print")),
                                    new XElement(Wsdp + "Types", "wprt:PrinterServiceType"),
                                    new XElement(Wsdp + "ServiceId", printer.EndpointId + "/print"))))));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves a QName of the Types list against the namespaces in scope where it was written.
        /// </summary>
        private static XName QName(XElement scope, string qname)
        {
            int colon = qname.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qname.Substring(0, colon)) ?? XNamespace.None;
            return ns + qname.Substring(colon + 1);
        }

        /// <summary>
        /// A match: the printer's endpoint, types, XAddr and the vendor extension with its address, host
        /// name, IEEE 1284 device id and serial number.
        /// </summary>
        private static XElement Match(string name, NetworkPrinter printer)
        {
            return new XElement(Wsd + name,
                new XElement(Wsa + "EndpointReference", new XElement(Wsa + "Address", printer.EndpointId)),
                new XElement(Wsd + "Types", "wsdp:Device wprt:PrintDeviceType"),
                new XElement(Wsd + "XAddrs", XAddr(printer)),
                new XElement(Wsd + "MetadataVersion", 1),
                new XElement(Hpd + "VendorExtension",
                    new XElement(Dict + "IPv4Address", printer.Address),
                    new XElement(Dict + "Hostname", printer.HostName),
                    new XElement(Pwg + "DeviceId", "MFG:" + printer.Manufacturer + ";MDL:" + printer.Model + ";CLS:PRINTER;"),
                    new XElement(Pwg + "SerialNumber", printer.SerialNumber)));
        }

        private static XElement Section(string dialect, XElement content)
        {
            return new XElement(Mex + "MetadataSection", new XAttribute("Dialect", Wsdp.NamespaceName + "/" + dialect), content);
        }

        /// <summary>
        /// A SOAP envelope relating to the request; discovery replies carry the application sequence.
        /// </summary>
        private XElement Reply(XElement request, string action, bool sequenced, XElement body)
        {
            return new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XAttribute(XNamespace.Xmlns + "wsa", Wsa),
                new XAttribute(XNamespace.Xmlns + "wsd", Wsd),
                new XAttribute(XNamespace.Xmlns + "wsdp", Wsdp),
                new XAttribute(XNamespace.Xmlns + "wprt", Wprt),
                new XElement(Soap + "Header",
                    new XElement(Wsa + "To", Anonymous),
                    new XElement(Wsa + "Action", action),
                    new XElement(Wsa + "MessageID", "urn:uuid:" + Guid.NewGuid()),
                    new XElement(Wsa + "RelatesTo", Header(request, "MessageID")?.Value),
                    sequenced ? new XElement(Wsd + "AppSequence",
                        new XAttribute("InstanceId", _instanceId),
                        new XAttribute("MessageNumber", Interlocked.Increment(ref _messageNumber))) : null),
                new XElement(Soap + "Body", body));
        }
    }
}
