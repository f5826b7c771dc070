// Stand-in for the elevated service behind the RPC endpoint: its print service ("PrintService", the
// PrintCommands ids). This file carries the spooler's commands, acting on the stand-in PC's
// "printQueues", "ports", "drivers", "defaultQueue", "deviceMetadata", the queues' PnP nodes in
// "devices" and their registry keys; TaskService, PcService and PrinterQueries add the service's
// other commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// Queue names compare without regard to case, as the spooler's do. A queue's "jobs" is a list
    /// of jobs or a count; "status" holds Win32 PRINTER_STATUS bits, "attributes" PRINTER_ATTRIBUTE
    /// bits.
    /// </summary>
    public static class PrintService
    {
        public const string ServiceName = "PrintService";

        private const string PrintersKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\";
        private const string TcpIpPortsKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\";
        private const string PrintEnumKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + PrintEnumNode;
        private const string PrintEnumNode = @"SWD\PRINTENUM\";
        private const string PrintQueueInterfaceClass = "{0ecef634-6ef0-472a-8085-5ad023ecbccd}";
        private const string ComputerContainerId = "00000000-0000-0000-ffff-ffffffffffff";
        private const string ClassDriverName = "Microsoft IPP Class Driver";
        private const string LocalPortDescription = "Local Port";
        private const string TcpIpPortDescription = "Standard TCP/IP Port";
        private const string DeviceProperties = "{A45C254E-DF1C-4EFD-8020-67D146A850E0},";
        private const string DriverProperties = "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},";

        private const int StatusPaused = 0x1;
        private const int StatusError = 0x2;
        private const int StatusOffline = 0x80;
        private const int AttributeWorkOffline = 0x400;
        /// <summary>
        /// PRINTER_ATTRIBUTE_LOCAL | DO_COMPLETE_FIRST, and ENABLE_BIDI for a printer's own queue.
        /// </summary>
        private const int LocalQueueAttributes = 0x240;
        private const int DeviceQueueAttributes = 0xA40;

        public static void Register(ServiceHost host)
        {
            Dictionary<uint, CommandHandler> commands = new Dictionary<uint, CommandHandler>
            {
                [(uint)PrintCommands.GetPrinterPorts] = GetPorts,
                [(uint)PrintCommands.GetPrinterInfo] = GetPrinterInfo,
                [(uint)PrintCommands.ClearPrintJobs] = ClearJobs,
                [(uint)PrintCommands.SetPrinterOnline] = SetOnline,
                [(uint)PrintCommands.ResumePrinter] = Resume,
                [(uint)PrintCommands.SetPrinterPort] = SetPort,
                [(uint)PrintCommands.CreatePrinterPort] = CreateTcpIpPort,
                [(uint)PrintCommands.InstallPrinter] = InstallPrinter,
                [(uint)PrintCommands.TriggerDriverUpdate] = TriggerDriverUpdate,
                [(uint)PrintCommands.AddNewPrinter] = AddPrinter,
                [(uint)PrintCommands.AddDriverPackage] = AddDriverPackage,
                [(uint)PrintCommands.AddLocalPort] = AddLocalPort,
                [(uint)PrintCommands.SetTheDefaultPrinter] = SetDefault,
                [(uint)PrintCommands.DeleteThePrinter] = DeletePrinter,
                [(uint)PrintCommands.GetPrinterDriverInfo] = GetDriverInfo,
                [(uint)PrintCommands.InstallDeviceMetadata] = InstallDeviceMetadata,
                [(uint)PrintCommands.SetDiagonoseAndFixSuccessInfo] = SetDiagnoseInfo
            };
            TaskService.AddCommands(commands);
            PcService.AddCommands(commands);
            PrinterQueries.AddCommands(commands);
            host.AddService(ServiceName, commands, PsdrServiceErrors.FunctionNotFoundError, PsdrServiceErrors.InternalError);
        }

        /// <summary>
        /// The named top-level list of the PC, created when the file has none.
        /// </summary>
        public static JArray List(JObject machine, string name)
        {
            if (!(machine[name] is JArray list))
            {
                list = new JArray();
                machine[name] = list;
            }
            return list;
        }

        private static JObject Find(JObject machine, string list, string field, string value)
        {
            return List(machine, list).Children<JObject>().FirstOrDefault(entry => string.Equals((string)entry[field], value, StringComparison.OrdinalIgnoreCase));
        }

        private static JObject Queue(JObject machine, JObject request)
        {
            string name = (string)request[PsdrSDKConstants.PrinterNameJsonName];
            return Find(machine, "printQueues", "name", name) ?? throw new ServiceFault(PsdrServiceErrors.InvalidPrinterName, name);
        }

        private static JObject Port(JObject machine, string portName)
        {
            return Find(machine, "ports", "portName", portName) ?? throw new ServiceFault(PsdrServiceErrors.InvalidPortName, portName);
        }

        private static void SetValue(JObject machine, string keyPath, string valueName, JToken data, RegistryValueDataTypes dataType = RegistryValueDataTypes.REG_SZ)
        {
            JObject registry = RegistryService.Registry(machine);
            JProperty key = RegistryService.FindKey(registry, keyPath);
            if (key == null)
            {
                key = new JProperty(keyPath, new JObject());
                registry.Add(key);
            }
            ((JObject)key.Value)[valueName] = new JObject
            {
                [RegistrySDKConstants.DataTypeJsonName] = (int)dataType,
                [RegistrySDKConstants.ValueDataJsonName] = data
            };
        }

        private static void DeleteKey(JObject machine, string keyPath)
        {
            foreach (JProperty key in RegistryService.Registry(machine).Properties().Where(key => string.Equals(key.Name, keyPath, StringComparison.OrdinalIgnoreCase)
                || key.Name.StartsWith(keyPath + "\\", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                key.Remove();
            }
        }

        private static JToken GetPorts(JObject machine, string requestJson, ref bool changed)
        {
            return new JArray(List(machine, "ports").Children<JObject>().Select(port => new JObject
            {
                [PsdrSDKConstants.PortNameJsonName] = port["portName"],
                [PsdrSDKConstants.PortDescriptionJsonName] = port["portDescription"]
            }));
        }

        private static JToken GetPrinterInfo(JObject machine, string requestJson, ref bool changed)
        {
            JObject queue = Queue(machine, JObject.Parse(requestJson));
            JToken jobs = queue["jobs"];
            return new JObject
            {
                [PsdrSDKConstants.PrinterNameJsonName] = queue["name"],
                [PsdrSDKConstants.PortNameJsonName] = queue["portName"],
                [PsdrSDKConstants.DriverNameJsonName] = queue["driverName"],
                [PsdrSDKConstants.JobsJsonName] = jobs is JArray list ? list.Count : (int?)jobs ?? 0,
                [PsdrSDKConstants.StatusJsonName] = (int?)queue["status"] ?? 0,
                [PsdrSDKConstants.AttributesJsonName] = (int?)queue["attributes"] ?? 0,
                [PsdrSDKConstants.IsRoamQueueJsonName] = (bool?)queue["isRoamQueue"] ?? false,
                [PsdrSDKConstants.RoamQueuePortNameJsonName] = (string)queue["roamQueuePortName"] ?? string.Empty,
                [PsdrSDKConstants.PrinterOfflineFixPortNameJsonName] = (string)queue["printerOfflineFixPortName"] ?? string.Empty,
                [PsdrSDKConstants.DiagonoseAndFixSuccessInfoJsonName] = (string)queue["diagonoseAndFixSuccessInfo"] ?? string.Empty
            };
        }

        private static JToken ClearJobs(JObject machine, string requestJson, ref bool changed)
        {
            JObject queue = Queue(machine, JObject.Parse(requestJson));
            queue["jobs"] = queue["jobs"] is JArray ? new JArray() : (JToken)0;
            changed = true;
            return true;
        }

        private static JToken SetOnline(JObject machine, string requestJson, ref bool changed)
        {
            JObject queue = Queue(machine, JObject.Parse(requestJson));
            queue["attributes"] = ((int?)queue["attributes"] ?? 0) & ~AttributeWorkOffline;
            queue["status"] = ((int?)queue["status"] ?? 0) & ~StatusOffline;
            changed = true;
            return true;
        }

        private static JToken Resume(JObject machine, string requestJson, ref bool changed)
        {
            JObject queue = Queue(machine, JObject.Parse(requestJson));
            queue["status"] = ((int?)queue["status"] ?? 0) & ~(StatusPaused | StatusError);
            changed = true;
            return true;
        }

        private static JToken SetPort(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            JObject queue = Queue(machine, request);
            JObject port = Port(machine, (string)request[PsdrSDKConstants.PortNameJsonName]);
            string portName = (string)port["portName"];
            queue["portName"] = portName;
            if ((string)port["portDescription"] == TcpIpPortDescription)
            {
                // The service keeps the TCP/IP port it put the queue on (the printer-offline fix's
                // port), which later diagnoses take as the queue's matching port.
                queue["printerOfflineFixPortName"] = portName;
            }
            SetValue(machine, PrintersKey + queue["name"], "Port", portName);
            changed = true;
            return true;
        }

        /// <summary>
        /// False when a port of that name exists already.
        /// </summary>
        private static JToken CreateTcpIpPort(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string portName = (string)request[PsdrSDKConstants.PortNameJsonName];
            string ipAddress = (string)request[PsdrSDKConstants.IpAddressJsonName];
            if (Find(machine, "ports", "portName", portName) != null)
            {
                return false;
            }
            List(machine, "ports").Add(new JObject { ["portName"] = portName, ["portDescription"] = TcpIpPortDescription, ["ipAddress"] = ipAddress });
            SetValue(machine, TcpIpPortsKey + portName, "HostName", ipAddress);
            changed = true;
            return true;
        }

        private static JToken AddLocalPort(JObject machine, string requestJson, ref bool changed)
        {
            string portName = (string)JObject.Parse(requestJson)[PsdrSDKConstants.PortNameJsonName];
            if (Find(machine, "ports", "portName", portName) != null)
            {
                return false;
            }
            List(machine, "ports").Add(new JObject { ["portName"] = portName, ["portDescription"] = LocalPortDescription, ["ipAddress"] = string.Empty });
            changed = true;
            return true;
        }

        /// <summary>
        /// A queue made on a local port is the roaming queue of a driver package (the only queues the
        /// library adds this way), so it is recorded as a roam queue on that port.
        /// </summary>
        private static JToken AddPrinter(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string name = (string)request[PsdrSDKConstants.PrinterNameJsonName];
            if (Find(machine, "printQueues", "name", name) != null)
            {
                throw new ServiceFault(PsdrServiceErrors.PrinterAlreadyExists, name);
            }
            JObject port = Port(machine, (string)request[PsdrSDKConstants.PortNameJsonName]);
            string driverName = (string)request[PsdrSDKConstants.DriverNameJsonName];
            if (Find(machine, "drivers", "name", driverName) == null)
            {
                throw new ServiceFault(PsdrServiceErrors.InvalidDriverName, driverName);
            }
            bool roamQueue = (string)port["portDescription"] == LocalPortDescription;
            AddQueue(machine, name, (string)port["portName"], driverName, ComputerContainerId, LocalQueueAttributes, null, null, roamQueue);
            changed = true;
            return true;
        }

        /// <summary>
        /// The queue, its PnP node (as the Windows stand-in reads nodes) and its registry key with
        /// Port, Printer Driver and PnPData (DeviceInstanceId: the printer's node, else the queue's).
        /// The manufacturer shown is the first word of the driver's name.
        /// </summary>
        private static void AddQueue(JObject machine, string name, string portName, string driverName, string containerId, int attributes, string hardwareId, string printerDeviceId, bool roamQueue)
        {
            string queueDeviceId = PrintEnumNode + Guid.NewGuid().ToString("B").ToUpperInvariant();
            List(machine, "printQueues").Add(new JObject
            {
                ["name"] = name,
                ["driverName"] = driverName,
                ["portName"] = portName,
                ["jobs"] = new JArray(),
                ["status"] = 0,
                ["attributes"] = attributes,
                ["isRoamQueue"] = roamQueue,
                ["roamQueuePortName"] = roamQueue ? portName : string.Empty,
                ["printerOfflineFixPortName"] = string.Empty,
                ["diagonoseAndFixSuccessInfo"] = string.Empty,
                ["deviceInstanceId"] = queueDeviceId,
                ["containerId"] = containerId,
                ["hardwareIds"] = hardwareId == null ? new JArray() : new JArray(hardwareId, @"PRINTENUM\" + hardwareId),
                ["interfaceId"] = @"\\?\" + queueDeviceId.Replace('\\', '#') + "#" + PrintQueueInterfaceClass
            });
            JObject driver = Find(machine, "drivers", "name", driverName);
            List(machine, "devices").Add(new JObject
            {
                ["id"] = queueDeviceId,
                ["properties"] = new JObject
                {
                    ["System.Devices.Parent"] = @"SWD\PRINTENUM\PrintQueues",
                    ["System.Devices.ContainerId"] = containerId,
                    [DeviceProperties + "14"] = name,
                    [DeviceProperties + "13"] = driverName.Split(' ')[0],
                    [DeviceProperties + "9"] = "PrintQueue",
                    ["System.Devices.IsNetworkConnected"] = printerDeviceId != null,
                    [DriverProperties + "3"] = (string)driver?["version"] ?? string.Empty,
                    [DriverProperties + "4"] = driverName
                }
            });
            SetValue(machine, PrintersKey + name, "Port", portName);
            SetValue(machine, PrintersKey + name, "Printer Driver", driverName);
            SetValue(machine, PrintersKey + name + @"\PnPData", "DeviceInstanceId", printerDeviceId ?? queueDeviceId);
            if (hardwareId != null)
            {
                SetValue(machine, PrintersKey + name + @"\PnPData", "HardwareID", hardwareId);
            }
        }

        /// <summary>
        /// Installs the WSD printer that function discovery finds (the PC's "wsdPrinters") at the
        /// address or with the endpoint id, with the class driver: a "WSD-&lt;guid&gt;" port, the
        /// printer's node SWD\PRINTENUM\&lt;port&gt; and its Enum key, the queue named after the
        /// model. A printer that has a queue already gets no second one.
        /// </summary>
        private static JToken InstallPrinter(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string ipAddress = (string)request[PsdrSDKConstants.IpAddressJsonName];
            string endpointId = BareId((string)request[PsdrSDKConstants.UuidJsonName]);
            JObject properties = List(machine, "wsdPrinters").Children<JObject>().Select(printer => printer["properties"] as JObject)
                .FirstOrDefault(p => p != null && ((!string.IsNullOrEmpty(ipAddress) && (string)p["System.Devices.Aep.DeviceAddress"] == ipAddress)
                    || (!string.IsNullOrEmpty(endpointId) && BareId((string)p["System.Devices.Aep.ContainerId"]) == endpointId)));
            if (properties == null)
            {
                throw new ServiceFault(PsdrServiceErrors.InstallTimeoutError, string.IsNullOrEmpty(ipAddress) ? endpointId : ipAddress);
            }
            string containerId = BareId((string)properties["System.Devices.Aep.ContainerId"]);
            JObject installed = List(machine, "printQueues").Children<JObject>()
                .FirstOrDefault(queue => ((string)queue["portName"] ?? string.Empty).StartsWith("WSD-") && BareId((string)queue["containerId"]) == containerId);
            if (installed != null)
            {
                return installed["name"];
            }
            string model = (string)properties["System.Devices.Aep.ModelName"];
            string manufacturer = (string)properties["System.Devices.Aep.Manufacturer"] ?? string.Empty;
            string hardwareId = @"WSDPRINT\" + (model.StartsWith(manufacturer + " ") ? manufacturer + model.Substring(manufacturer.Length + 1) : model).Replace(' ', '_');
            string name = model;
            for (int copy = 1; Find(machine, "printQueues", "name", name) != null; copy++)
            {
                name = $"{model} (Copy {copy})";
            }
            string portName = "WSD-" + Guid.NewGuid();
            string printerDeviceId = PrintEnumNode + portName;
            List(machine, "ports").Add(new JObject { ["portName"] = portName, ["portDescription"] = "WSD Port", ["ipAddress"] = properties["System.Devices.Aep.DeviceAddress"] });
            List(machine, "devices").Add(new JObject
            {
                ["id"] = printerDeviceId,
                ["name"] = model,
                ["class"] = "Printer",
                ["containerId"] = containerId,
                ["enabled"] = true,
                ["problemCode"] = 0,
                ["hardwareIds"] = new JArray(hardwareId)
            });
            SetValue(machine, PrintEnumKey + portName, "ContainerID", "{" + containerId + "}");
            SetValue(machine, PrintEnumKey + portName, "HardwareID", new JArray(hardwareId), RegistryValueDataTypes.REG_MULTI_SZ);
            AddQueue(machine, name, portName, ClassDriverName, containerId, DeviceQueueAttributes, hardwareId, printerDeviceId, false);
            changed = true;
            return name;
        }

        /// <summary>
        /// A GUID or endpoint id without "urn:uuid:" and braces, lower case.
        /// </summary>
        private static string BareId(string id)
        {
            return id?.ToLowerInvariant().Replace("urn:uuid:", string.Empty).Trim('{', '}');
        }

        /// <summary>
        /// A queue that has no driver of its model yet (the model is its name without " (Copy n)")
        /// gets the first installed driver named after the model.
        /// </summary>
        private static JToken TriggerDriverUpdate(JObject machine, string requestJson, ref bool changed)
        {
            JObject queue = Queue(machine, JObject.Parse(requestJson));
            string model = Regex.Replace((string)queue["name"], @" \(Copy \d+\)$", string.Empty);
            JObject driver = List(machine, "drivers").Children<JObject>().FirstOrDefault(d => ((string)d["name"]).StartsWith(model, StringComparison.OrdinalIgnoreCase));
            if (driver == null || ((string)queue["driverName"]).StartsWith(model, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            queue["driverName"] = driver["name"];
            SetValue(machine, PrintersKey + queue["name"], "Printer Driver", driver["name"]);
            JObject properties = Find(machine, "devices", "id", (string)queue["deviceInstanceId"])?["properties"] as JObject;
            if (properties != null)
            {
                properties[DriverProperties + "3"] = driver["version"];
                properties[DriverProperties + "4"] = driver["name"];
            }
            changed = true;
            return true;
        }

        /// <summary>
        /// Stages the driver of that INF file (which must exist), its version read from the INF's
        /// DriverVer line.
        /// </summary>
        private static JToken AddDriverPackage(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string infPath = (string)request[PsdrSDKConstants.InfPathJsonName];
            string driverName = (string)request[PsdrSDKConstants.DriverNameJsonName];
            if (!File.Exists(infPath))
            {
                throw new ServiceFault(PsdrServiceErrors.InternalError, $"no file {infPath}");
            }
            Match driverVer = Regex.Match(File.ReadAllText(infPath), @"^\s*DriverVer\s*=\s*[^,\r\n]*,\s*([\d.]+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            Find(machine, "drivers", "name", driverName)?.Remove();
            List(machine, "drivers").Add(new JObject
            {
                ["name"] = driverName,
                ["version"] = driverVer.Success ? driverVer.Groups[1].Value : string.Empty,
                ["infPath"] = infPath
            });
            changed = true;
            return true;
        }

        private static JToken SetDefault(JObject machine, string requestJson, ref bool changed)
        {
            machine["defaultQueue"] = Queue(machine, JObject.Parse(requestJson))["name"];
            changed = true;
            return true;
        }

        /// <summary>
        /// The queue goes with its node and registry key; a WSD port no other queue uses goes with
        /// its printer's node and Enum key.
        /// </summary>
        private static JToken DeletePrinter(JObject machine, string requestJson, ref bool changed)
        {
            JObject queue = Queue(machine, JObject.Parse(requestJson));
            string name = (string)queue["name"];
            string portName = (string)queue["portName"] ?? string.Empty;
            // The queue goes at once even with jobs in it, unlike the Windows spooler, which only
            // marks such a printer pending deletion.
            queue.Remove();
            Find(machine, "devices", "id", (string)queue["deviceInstanceId"])?.Remove();
            DeleteKey(machine, PrintersKey + name);
            if (string.Equals((string)machine["defaultQueue"], name, StringComparison.OrdinalIgnoreCase))
            {
                machine["defaultQueue"] = null;
            }
            if (portName.StartsWith("WSD-") && Find(machine, "printQueues", "portName", portName) == null)
            {
                Find(machine, "ports", "portName", portName)?.Remove();
                Find(machine, "devices", "id", PrintEnumNode + portName)?.Remove();
                DeleteKey(machine, PrintEnumKey + portName);
            }
            changed = true;
            return true;
        }

        private static JToken GetDriverInfo(JObject machine, string requestJson, ref bool changed)
        {
            string driverName = (string)Queue(machine, JObject.Parse(requestJson))["driverName"];
            JObject driver = Find(machine, "drivers", "name", driverName);
            return new JObject
            {
                [PsdrSDKConstants.DriverNameJsonName] = driverName,
                [PsdrSDKConstants.DriverVersionJsonName] = (string)driver?["version"] ?? string.Empty,
                [PsdrSDKConstants.InfPathJsonName] = (string)driver?["infPath"] ?? string.Empty
            };
        }

        private static JToken SetDiagnoseInfo(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            Queue(machine, request)["diagonoseAndFixSuccessInfo"] = request[PsdrSDKConstants.DiagonoseAndFixSuccessInfoJsonName];
            changed = true;
            return true;
        }

        /// <summary>
        /// A device metadata package is a .devicemetadata-ms file; the path is a folder holding one
        /// or more (at any depth) or a .zip archive holding them. Each one installed is recorded by
        /// file name in "deviceMetadata".
        /// </summary>
        private static JToken InstallDeviceMetadata(JObject machine, string requestJson, ref bool changed)
        {
            string path = (string)JObject.Parse(requestJson)[PsdrSDKConstants.MetadataPackagePathJsonName] ?? string.Empty;
            List<string> packages = new List<string>();
            if (Directory.Exists(path))
            {
                packages.AddRange(Directory.EnumerateFiles(path, "*.devicemetadata-ms", SearchOption.AllDirectories).Select(Path.GetFileName));
            }
            else if (File.Exists(path) && path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                using (ZipArchive archive = ZipFile.OpenRead(path))
                {
                    packages.AddRange(archive.Entries.Where(entry => entry.Name.EndsWith(".devicemetadata-ms", StringComparison.OrdinalIgnoreCase)).Select(entry => entry.Name));
                }
            }
            if (packages.Count == 0)
            {
                throw new ServiceFault(PsdrServiceErrors.InvalidMetadataPackageStructure, path);
            }
            // Only package file names are recorded here, and nothing is copied, unlike Windows,
            // which places installed packages in its device metadata store.
            JArray installed = List(machine, "deviceMetadata");
            foreach (string package in packages.Where(package => !installed.Any(entry => (string)entry == package)))
            {
                installed.Add(package);
            }
            changed = true;
            return true;
        }
    }
}
