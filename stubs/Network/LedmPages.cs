// Stands in for: a printer's LEDM interface (the XML pages and product actions of its embedded web server), served
// over HTTPS for a network printer and as raw HTTP over its USB port for a USB printer. Every page is built from the
// printer's entry in the printer file, read again per request; a PUT changes that entry and writes the file back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;

namespace Stubs.Network
{
    /// <summary>
    /// Answers the LEDM GETs and PUTs of one printer of the file.
    /// </summary>
    public class LedmPages
    {
        private static readonly XNamespace Dd = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";
        private static readonly XNamespace Ledm = "http://www.hp.com/schemas/imaging/con/ledm/2007/09/21";
        private static readonly XNamespace Io = "http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30";
        private static readonly XNamespace Map = "http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27";
        private static readonly XNamespace PrdCfgDyn = "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05";
        private static readonly XNamespace FwuDyn = "http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12";
        private static readonly XNamespace PsDyn = "http://www.hp.com/schemas/imaging/con/ledm/productstatusdyn/2007/10/31";
        private static readonly XNamespace PsCat = "http://www.hp.com/schemas/imaging/con/ledm/productstatuscategories/2007/10/31";
        private static readonly XNamespace Ad = "http://www.hp.com/schemas/imaging/con/ledm/alertdetails/2007/10/31";
        private static readonly XNamespace CcDyn = "http://www.hp.com/schemas/imaging/con/ledm/consumableconfigdyn/2007/11/19";

        /// <summary>
        /// The prefix each namespace is written with; a page declares the ones it uses on its root.
        /// </summary>
        private static readonly Dictionary<XNamespace, string> Prefixes = new Dictionary<XNamespace, string>
        {
            { Dd, "dd" }, { Ledm, "ledm" }, { Io, "io" }, { Map, "map" }, { PrdCfgDyn, "prdcfgdyn" }, { FwuDyn, "fwudyn" },
            { PsDyn, "psdyn" }, { PsCat, "pscat" }, { Ad, "ad" }, { CcDyn, "ccdyn" }
        };

        private const string DiscoveryTreePath = "/DevMgmt/DiscoveryTree.xml";
        private const string AdaptersPath = "/IoMgmt/Adapters";
        private const string ActionsPath = "/ProductActions";
        private const string FirmwareConfigPath = "/FirmwareUpdate/WebFWUpdate/Config";

        /// <summary>
        /// The pages besides the adapters' own that the discovery tree lists when the printer serves them.
        /// </summary>
        private static readonly string[] TreePaths =
        {
            "/DevMgmt/ProductConfigDyn.xml", "/DevMgmt/ProductStatusDyn.xml", "/DevMgmt/ConsumableConfigDyn.xml",
            "/DevMgmt/WarrantyDyn.xml", "/FirmwareUpdate/FirmwareUpdateDyn.xml", ActionsPath + "/ProductActionsManifest.xml", AdaptersPath
        };

        private static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };
        private static readonly object FileLock = new object();

        private readonly string _path;
        private readonly Predicate<NetworkPrinter> _isPrinter;

        public LedmPages(string networkFilePath, Predicate<NetworkPrinter> isPrinter)
        {
            _path = networkFilePath;
            _isPrinter = isPrinter;
        }

        /// <summary>
        /// GET gives the page or 404; PUT carries out the action (200), refusing missing or wrong
        /// credentials of a printer with a password (401), unknown paths (404) and bodies it cannot use (400).
        /// </summary>
        public HttpReply Respond(HttpRequest request)
        {
            NetworkPrinter printer = NetworkFile.Load(_path).Printers.Find(_isPrinter);
            HttpReply reply = Respond(printer, request);
            reply.ConnectionClose = printer != null && printer.UsbConnectionClose;
            return reply;
        }

        private HttpReply Respond(NetworkPrinter printer, HttpRequest request)
        {
            string path = request.Path.Split('?')[0];
            if (printer == null || !printer.Ledm)
            {
                return Status(404);
            }
            if (request.Method == "PUT")
            {
                return Put(printer, path, request);
            }
            XElement page = request.Method == "GET" ? Page(printer, path) : null;
            return page == null ? Status(404) : new HttpReply
            {
                ContentType = "text/xml",
                Body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + page)
            };
        }

        private static HttpReply Status(int status)
        {
            return new HttpReply { Status = status };
        }

        private static XElement Page(NetworkPrinter printer, string path)
        {
            switch (path)
            {
                case DiscoveryTreePath:
                    return Root(Ledm + "DiscoveryTree", TreePaths.Where(tree => Page(printer, tree) != null)
                        .Select(tree => new XElement(Ledm + "SupportedTree", new XElement(Dd + "ResourceURI", tree))));
                case "/DevMgmt/ProductConfigDyn.xml":
                    return Root(PrdCfgDyn + "ProductConfigDyn", new XElement(PrdCfgDyn + "ProductInformation",
                        new XElement(Dd + "MakeAndModel", printer.Model),
                        new XElement(Dd + "MakeAndModelBase", printer.Model),
                        new XElement(Dd + "Version", new XElement(Dd + "Revision", printer.FirmwareVersion)),
                        new XElement(Dd + "SerialNumber", printer.SerialNumber),
                        new XElement(Dd + "ProductNumber", printer.ProductNumber),
                        Text(Dd + "BornOnDate", printer.BornOnDate),
                        new XElement(Dd + "PasswordStatus", string.IsNullOrEmpty(printer.Password) ? "notSet" : "set")));
                case "/DevMgmt/ProductStatusDyn.xml":
                    return Root(PsDyn + "ProductStatusDyn",
                        printer.StatusCategories.Select(category => new XElement(PsDyn + "Status", new XElement(PsCat + "StatusCategory", category))),
                        new XElement(PsDyn + "AlertTable", printer.Alerts.Select(alert => new XElement(PsDyn + "Alert",
                            new XElement(Ad + "ProductStatusAlertID", alert.Id),
                            new XElement(Ad + "Severity", alert.Severity),
                            new XElement(Ad + "AlertPriority", alert.Priority)))));
                case "/DevMgmt/ConsumableConfigDyn.xml":
                    return Root(CcDyn + "ConsumableConfigDyn", printer.Supplies.Select(supply => new XElement(CcDyn + "ConsumableInfo",
                        new XElement(Dd + "MarkerColor", supply.Color),
                        new XElement(Dd + "ConsumablePercentageLevelRemaining", supply.Level),
                        new XElement(Dd + "ConsumableState", supply.State))));
                case "/DevMgmt/WarrantyDyn.xml":
                    return printer.Warranty == null ? null : Root("WarrantyDyn", new XElement(Dd + "WarrantyStatus", printer.Warranty));
                case "/FirmwareUpdate/FirmwareUpdateDyn.xml":
                    PrinterFirmwareUpdate firmware = printer.FirmwareUpdate;
                    return firmware == null ? null : Root(FwuDyn + "FirmwareUpdateDyn", new XElement(FwuDyn + "FirmwareUpdate",
                        new XElement(FwuDyn + "Class", "webFWUpdate"),
                        new XElement(FwuDyn + "Config",
                            Text(FwuDyn + "UpdateLockState", firmware.LockState),
                            Text(FwuDyn + "AutomaticCheck", firmware.AutoCheck),
                            Text(FwuDyn + "AutomaticUpdate", firmware.AutoUpdate))));
                case ActionsPath + "/ProductActionsManifest.xml":
                    return Root(Map + "ResourceMap", printer.ProductActions.Select(action => new XElement(Map + "ResourceNode",
                        new XElement(Map + "ResourceLink", new XElement(Dd + "ResourceURI", action)))));
                case AdaptersPath:
                    return Root(Io + "Adapters", printer.Adapters.Select(adapter => new XElement(Io + "Adapter",
                        new XElement(Io + "HardwareConfig",
                            new XElement(Dd + "Name", adapter.Name),
                            new XElement(Dd + "DeviceConnectivityPortType", adapter.PortType),
                            new XElement(Dd + "ConnectionState", adapter.ConnectionState)),
                        new XElement(Map + "ResourceNode", new XElement(Map + "ResourceLink", new XElement(Dd + "ResourceURI", AdapterPath(adapter)))))));
            }

            foreach (PrinterAdapter adapter in printer.Adapters)
            {
                if (path == AdapterPath(adapter) + "/Protocols")
                {
                    return Root(Io + "Protocols", new XElement(Io + "Protocol",
                        new XElement(Dd + "IPv4", Enabled(adapter.Ipv4 != null)),
                        new XElement(Dd + "IPv6", Enabled(adapter.Ipv6.Count > 0)),
                        new XElement(Io + "Addresses",
                            new XElement(Io + "IPv4Addresses", adapter.Ipv4 == null ? null
                                : new XElement(Io + "IPv4Address", new XElement(Dd + "IPv4Address", adapter.Ipv4))),
                            new XElement(Io + "IPv6Addresses", adapter.Ipv6.Select(ipv6 => new XElement(Io + "IPv6Address", new XElement(Dd + "IPv6Address", ipv6)))))));
                }
                if (path == AdapterPath(adapter) + "/Profiles/Active")
                {
                    return Root(Io + "Profiles", new XElement(Io + "NetworkProfile",
                        new XElement(Io + "IPv4Network", new XElement(Dd + "IPv4", Enabled(adapter.Ipv4 != null)), Text(Dd + "IPAddress", adapter.Ipv4)),
                        new XElement(Io + "IPv6Network", new XElement(Dd + "IPv6", Enabled(adapter.Ipv6.Count > 0)), adapter.Ipv6.Select(ipv6 => new XElement(Dd + "IPAddress", ipv6))),
                        Text(Dd + "HostName", adapter.HostName),
                        adapter.Ssid == null ? null : new XElement(Io + "WifiNetwork",
                            new XElement(Dd + "SSID", adapter.Ssid),
                            Text(Dd + "BSSID", adapter.Bssid),
                            Text(Dd + "Channel", adapter.Channel),
                            Text(Dd + "FrequencyBand", adapter.Band),
                            Text(Dd + "SignalStrength", adapter.Signal))));
                }
            }
            return null;
        }

        /// <summary>
        /// A page's root, declaring the prefix of every namespace the page uses.
        /// </summary>
        private static XElement Root(XName name, params object[] content)
        {
            var root = new XElement(name, content);
            foreach (XNamespace ns in root.DescendantsAndSelf().Select(element => element.Name.Namespace).Distinct().Where(Prefixes.ContainsKey))
            {
                root.Add(new XAttribute(XNamespace.Xmlns + Prefixes[ns], ns.NamespaceName));
            }
            return root;
        }

        /// <summary>
        /// The element, or nothing when the state has no value for it.
        /// </summary>
        private static XElement Text(XName name, object value)
        {
            return value == null ? null : new XElement(name, value);
        }

        private static string Enabled(bool enabled)
        {
            return enabled ? "enabled" : "disabled";
        }

        /// <summary>
        /// eth0 -> /IoMgmt/Adapters/Eth0, wifi0 -> /IoMgmt/Adapters/Wifi0.
        /// </summary>
        private static string AdapterPath(PrinterAdapter adapter)
        {
            return AdaptersPath + "/" + char.ToUpperInvariant(adapter.Name[0]) + adapter.Name.Substring(1);
        }

        /// <summary>
        /// Factory defaults (all: also clears the password; network), a reset on next boot (carried out at the next
        /// power cycle), a power cycle or dirty power cycle (counted), or the web firmware update's settings.
        /// </summary>
        private HttpReply Put(NetworkPrinter printer, string path, HttpRequest request)
        {
            if (!string.IsNullOrEmpty(printer.Password) && Credentials(request) != printer.User + ":" + printer.Password)
            {
                // A 401 from this stub carries no WWW-Authenticate header, although HTTP requires
                // one on every 401 response.
                return Status(401);
            }
            XElement body;
            try
            {
                body = request.Body.Length == 0 ? null : XElement.Parse(Encoding.UTF8.GetString(request.Body));
            }
            catch (XmlException)
            {
                return Status(400);
            }
            string value = body?.Value.Trim();

            if (path == FirmwareConfigPath && printer.FirmwareUpdate != null)
            {
                string check = (string)body?.Descendants(FwuDyn + "AutomaticCheck").FirstOrDefault();
                string update = (string)body?.Descendants(FwuDyn + "AutomaticUpdate").FirstOrDefault();
                return check == null && update == null ? Status(400) : Save(entry =>
                {
                    if (check != null)
                    {
                        entry["firmwareUpdate"]["autoCheck"] = check.Trim();
                    }
                    if (update != null)
                    {
                        entry["firmwareUpdate"]["autoUpdate"] = update.Trim();
                    }
                });
            }
            string action = path.StartsWith(ActionsPath + "/") ? path.Substring(ActionsPath.Length) : null;
            if (action == null || !printer.ProductActions.Contains(action))
            {
                return Status(404);
            }
            switch (action)
            {
                case "/FactoryDefaults" when value == "all":
                    // A real factory reset returns the printer's settings to their defaults; this
                    // stub only records which reset was asked for and, for "all", clears the
                    // password, leaving every other field of the entry as it was.
                    return Save(entry =>
                    {
                        entry["lastReset"] = "all";
                        entry["password"] = "";
                    });
                case "/FactoryDefaults" when value == "network":
                    return Save(entry => entry["lastReset"] = "network");
                case "/ResetOnNextBoot" when !string.IsNullOrEmpty(value):
                    return Save(entry => entry["resetOnNextBoot"] = value);
                case "/PowerCycle":
                case "/DirtyPowerCycle":
                    string counter = action == "/PowerCycle" ? "powerCycles" : "dirtyPowerCycles";
                    // A real power cycle restarts the printer; this stub only counts it and
                    // applies the scheduled reset, and its server goes on answering throughout.
                    return Save(entry =>
                    {
                        entry[counter] = ((int?)entry[counter] ?? 0) + 1;
                        if (!string.IsNullOrEmpty((string)entry["resetOnNextBoot"]))
                        {
                            entry["lastReset"] = (string)entry["resetOnNextBoot"];
                            entry["resetOnNextBoot"] = null;
                        }
                    });
                default:
                    return Status(400);
            }
        }

        /// <summary>
        /// "user:password" of a Basic Authorization header, or null.
        /// </summary>
        private static string Credentials(HttpRequest request)
        {
            string authorization;
            // Only the exact spelling "Basic " is taken here, whereas HTTP treats authentication
            // scheme names as case-insensitive.
            if (!request.Headers.TryGetValue("Authorization", out authorization) || !authorization.StartsWith("Basic "))
            {
                return null;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Changes the printer's entry in the file (other entries and fields kept as they are) and writes the file
        /// back through a temporary file, so a reader never sees half of it.
        /// </summary>
        private HttpReply Save(Action<JsonNode> change)
        {
            lock (FileLock)
            {
                int index = NetworkFile.Load(_path).Printers.FindIndex(_isPrinter);
                JsonNode file = JsonNode.Parse(File.ReadAllText(_path));
                change(file["printers"][index]);
                string temporary = _path + ".tmp";
                File.WriteAllText(temporary, file.ToJsonString(Indented));
                File.Move(temporary, _path, true);
            }
            return Status(200);
        }
    }
}
