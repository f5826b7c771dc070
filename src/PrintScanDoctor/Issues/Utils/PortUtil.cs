/*
 * Works out which port a print queue uses, reads the address behind that port, checks whether the
 * device answers, and builds and assigns a new TCP/IP port when needed. WSD ports resolve through
 * their PRINTENUM ContainerID to DAFWSDProvider or IPP keys, which give a friendly name and a
 * LocationInformation URL. TCP/IP ports are read from the HostName value under the Standard TCP/IP
 * Port monitor. FindMatchingPrinterPort can overwrite the shared PrintQueueData.IpAddress, and
 * CheckPrinterConnection later pings whatever address is stored there. Most readers catch
 * exceptions, log them and return an empty string rather than throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Shared;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Stateless helpers over registry, WMI and spooler calls; apart from the prefix array, every
    /// method works only on its arguments and the DiagnosticsData passed in.
    /// </summary>
    internal static class PortUtil
    {
        #region Get Port Name from PnpDeviceInstanceId

        /// <summary>
        /// This method query the device instance Id from WMI and parse it to get the port name.
        /// </summary>
        /// <param name="strPrinterName">Name of the printer.</param>
        /// <returns>Port name</returns>
        internal static string GetPortNameFromPnpDeviceInstanceId(string strPrinterName)
        {
            LoggerUtil.LogEntry("strPrinterName=" + strPrinterName);

            string portName = String.Empty;

            // Empty names and standard OS queues return an empty port name without querying the
            // device instance id.
            if (string.IsNullOrEmpty(strPrinterName) || PrintQueueHelper.IsStandardOSPrintQueue(strPrinterName))
            {
                LoggerUtil.LogInfo("Skipping standard or empty Print queue name. [" + strPrinterName + "]");
                return portName;
            }

            try
            {
                string deviceInstanceId = CommonUtil.GetDeviceInstanceId(strPrinterName);
                LoggerUtil.LogInfo("Fetch Device Instance Id, deviceInstanceId=" + deviceInstanceId);

                if (!string.IsNullOrEmpty(deviceInstanceId))
                {
                    // USB instance ids are split on '&' and keep the fourth segment: "USB\x&y&z&w"
                    // gives "w". Other ids are split on backslashes and keep the third segment:
                    // "A\B\C" gives "C". An id with too few segments throws
                    // IndexOutOfRangeException, which the catch below turns into an empty result.
                    if(deviceInstanceId.ToLower().StartsWith("usb"))
                    {
                        portName = deviceInstanceId.Split('&')[3];
                    }
                    else
                    {
                        portName = deviceInstanceId.Split('\\')[2];
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, including a short id or a failed lookup, yields an empty port name
                // rather than a partial one.
                portName = string.Empty;
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("portName=" + portName);

            return portName;
        }
        #endregion


        #region Check Printer is pingable or USB Device reachable

        /// <summary>
        /// Check Printer connection either Usb or Network.
        /// </summary>
        /// <returns>True if device is reachable</returns>
        internal static bool CheckPrinterConnection(DiagnosticsData diagnosticData)
        {
            LoggerUtil.LogEntry();

            bool deviceReachable = false;

            // Roam queues count as reachable at once, with no USB discovery and no ping.
            if(diagnosticData.PrintQueueData.IsRoamQueue)
            {
                deviceReachable = true;
                return deviceReachable;
            }

            // A port name starting with "usb" (case-insensitive) has no IP address to ping, so
            // reachability depends on USB discovery finding a matching device.
            if (diagnosticData.PrintQueueData.PortName.ToLower().StartsWith("usb"))
            {
                DeviceDiscoveryUtil discoveryUtil = new DeviceDiscoveryUtil();
                Device printerDevice = discoveryUtil.DiscoverMatchingUsbDevice(diagnosticData);
                if (printerDevice != null)
                {
                    deviceReachable = true;
                }
            }
            else
            {
                LoggerUtil.LogInfo("Pinging the device. IpAddress=" + diagnosticData.PrintQueueData.IpAddress);

                // Every non-USB port is tested by pinging the IpAddress stored on the queue, which
                // FindMatchingPrinterPort may have replaced.
                if (HttpUtil.Ping(diagnosticData.PrintQueueData.IpAddress))
                {
                    deviceReachable = true;
                }
            }

            LoggerUtil.LogInfo(string.Format("Method Exit. deviceReachable={0}", deviceReachable));

            return deviceReachable;
        }
        #endregion

        #region Identify the matching printer port in registry.

        /// <summary>
        /// Chooses the port to repair in priority order: the roam queue port, then the offline-fix
        /// port when both its name and IP are set, then the port name recorded at queue creation,
        /// but only when that name is USB or WSD. Any other creation-time name leaves the result
        /// empty.
        /// </summary>
        internal static string FindMatchingPrinterPort(DiagnosticsData diagnosticData)
        {
            string matchingPortName = string.Empty;
            PrintQueue printerInfo = diagnosticData.PrintQueueData;

            LoggerUtil.LogEntry();

            //if roam queue found, use RoamQueuePortName
            if (printerInfo.IsRoamQueue)
            {
                matchingPortName = printerInfo.RoamQueuePortName;
            }
            else if (!string.IsNullOrWhiteSpace(printerInfo.PrinterOfflineFixPortName)
                && !string.IsNullOrWhiteSpace(printerInfo.PrinterOfflineFixPortIPAddress))
            {
                matchingPortName = printerInfo.PrinterOfflineFixPortName;
                // Overwrites the shared queue IP so that later pings and messages use the address
                // that belongs to the offline-fix port.
                printerInfo.IpAddress = printerInfo.PrinterOfflineFixPortIPAddress;
            }
            else
            {
                LoggerUtil.LogInfo("QueueCreationTimePortName=" + printerInfo.QueueCreationTimePortName);

                if(!string.IsNullOrEmpty(printerInfo.QueueCreationTimePortName))
                {
                    if(printerInfo.QueueCreationTimePortName.ToLower().StartsWith("usb"))
                    {
                        matchingPortName = printerInfo.QueueCreationTimePortName;
                    }
                    else if(printerInfo.QueueCreationTimePortName.ToLower().StartsWith("wsd-"))
                    {
                        matchingPortName = printerInfo.QueueCreationTimePortName;
                        // The IP is read again when none is known, or when the chosen WSD port
                        // differs (case-insensitively) from the queue's current port, because the
                        // stored IP then belongs to the other port.
                        if(string.IsNullOrEmpty(printerInfo.IpAddress) || !matchingPortName.ToLower().Equals(printerInfo.PortName.ToLower()))
                        {
                            printerInfo.IpAddress = PortUtil.ReadWsdPortIPAddress(matchingPortName);
                        }
                    }
                }
            }

            LoggerUtil.LogExit("matchingPortName = " + matchingPortName + ", IP Address = " + printerInfo.IpAddress);


            return matchingPortName;
        }
        #endregion

        #region Read FriendlyName from ContainerId reg path

        /// <param name="containerIdRegPath">ContainerId regitry path</param>
        /// <param name="excludeHostName"> If true, does not include HostName</param>
        internal static string TryReadContainerIdFriendlyName(string containerIdRegPath, bool excludeHostName = true)
        {
            // Reads FriendlyName from the given key and, when excludeHostName is true, trims it to
            // one part. An empty path or a registry failure returns an empty string.
            LoggerUtil.LogEntry("containerIdRegPath = [" + containerIdRegPath + "]");

            //sample value - Darwin-CN133SW39ZAA(Mopria Projection 4.0.0.544)
            string friendlyName = String.Empty;

            if (string.IsNullOrEmpty(containerIdRegPath))
            {
                return friendlyName;
            }

            try
            {
                friendlyName = RegistryUtil.GetRegistryValue(containerIdRegPath, "FriendlyName");

                // Parentheses are tested first, so "Name(Inner)" splits into "Name", "Inner" and
                // "" and returns "Inner". Only when there is no '(' does "Name [Host]" split into
                // "Name ", "Host" and "" and return "Name". A value with both kinds of bracket
                // keeps the part in parentheses.
                if (excludeHostName && !string.IsNullOrEmpty(friendlyName))
                {
                    //for CC or EWS ports, the format is DeviceName [DeviceHostName]
                    if (friendlyName.Contains("("))
                    {
                        char[] charSeparators = new[] { '(', ')' };
                        friendlyName = friendlyName.Split(charSeparators)[1].Trim();
                    }
                    else if (friendlyName.Contains("["))
                    {
                        char[] charSeparators = new[] { '[', ']' };

                        friendlyName = friendlyName.Split(charSeparators)[0].Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogEntry("friendlyName = [" + friendlyName + "]");
            return friendlyName;
        }

        /// <summary>
        /// Tries three registry keys in turn and returns the first non-blank friendly name: the
        /// DAFWSDProvider urn:uuid key, then the DAFWSDProvider urn key, then the IPP key. The IPP
        /// result is returned as it is, even if empty. Callers check containerID for emptiness
        /// before calling.
        /// </summary>
        internal static string GetContainerIdFriendlyName(string containerID, bool excludeHostName)
        {
            string friendlyName = string.Empty;

            //For Printer spooler porttype printing, we need to check containerID under "DAFWSDProvider\urn:uuid"
            // only valid for print function in devices that use the Print3 WSDAPI Print capabilty
            friendlyName =
                       TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:uuid:" + containerID, excludeHostName);
            if (!string.IsNullOrWhiteSpace(friendlyName))
            {
                return friendlyName;
            }

            // getting the container ID from registry for the print temp queue not able to find the IP
            // we try to get FriendlyName of the containerID
            friendlyName =
                     TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:" + containerID, excludeHostName);
            if (!string.IsNullOrWhiteSpace(friendlyName))
            {
                return friendlyName;
            }

            // fetching the container ID from IPP protocol
            friendlyName =
                     TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\IPP\\" + containerID, excludeHostName);

            return friendlyName;
        }


        #endregion

        /// <summary>
        /// Method just to read registry data 'FriendlyName' of WSD port.
        /// </summary>
        /// <param name="portName"> portname </param>
        /// <param name="excludeHostName"> If true, does not include HostName</param>
        internal static string ReadWsdPortFriendlyName(string portName, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            // sample value - POS-Y19AH032027,WSD-9e4b7d43-b8c2-4dec-9cd1-a24af61b85b9,9e4b7d43-b8c2-4dec-9cd1-a24af61b85b9
            string friendlyName = string.Empty;
            // The "WSD-" prefix test is case-sensitive here, so a port named "wsd-..." returns an
            // empty name.
            if (string.IsNullOrEmpty(portName) || (!portName.StartsWith("WSD-")))
            {
                return friendlyName;
            }

            // An empty container id stops the lookup early, so the three registry keys are never
            // tried with an empty id.
            string containerID = PortUtil.GetWsdPortContainerId(portName);

            if (string.IsNullOrEmpty(containerID))
            {
                return friendlyName;
            }

            friendlyName = GetContainerIdFriendlyName(containerID, excludeHostName);
            
            LoggerUtil.LogExit("friendlyName=" + friendlyName);

            return friendlyName;
        }

        /// <summary>
        /// Method just to read FriendlyName from Container ID.
        /// </summary>
        /// <param name="containerID"> Container ID of device </param>
        internal static string ReadContainerIdFriendlyName(string containerID, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("ContainerID=" + containerID);

            string friendlyName = string.Empty;
            // Same lookup as ReadWsdPortFriendlyName, but for a container id that is already
            // known, so no port name is resolved.
            if (string.IsNullOrEmpty(containerID))
            {
                return friendlyName;
            }

            friendlyName = GetContainerIdFriendlyName(containerID, excludeHostName);

            LoggerUtil.LogExit("friendlyName=" + friendlyName);

            return friendlyName;
        }

        /// <summary>
        /// Method just to read the containerID of WSD port.
        /// </summary>
        /// <param name="portName"> portname </param>
        internal static string GetWsdPortContainerId(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            string containerID = string.Empty;

            // Only ports with the exact "WSD-" prefix have a PRINTENUM entry to read; every other
            // name returns empty.
            if (string.IsNullOrEmpty(portName) || (!portName.StartsWith("WSD-")))
            {
                return containerID;
            }

            try
            {
                containerID = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\PRINTENUM\\" + portName, "ContainerID");

                //only container id
                char[] charSeparators = new[] { '{', '}' };

                // The ContainerID value holds a braced id, so "{abc}" splits into "", "abc" and ""
                // and keeps "abc". A value without braces throws on the index and is returned as
                // empty.
                containerID = containerID.Split(charSeparators)[1];
            }
            catch (Exception ex)
            {
                containerID = string.Empty;
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("containerID=" + containerID);

            return containerID;
        }

        #region Read Ip address from registry

        internal static string ReadPrinterPortIpAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            string ipAddress = string.Empty;

            // A name containing "usb" anywhere, in any case, is skipped. WSD ports resolve through
            // their container id, and TCP/IP ports are checked against the spooler's port list.
            // Any other port gives an empty address.
            if (!string.IsNullOrEmpty(portName) && !portName.ToLower().Contains("usb"))
            {
                if (portName.StartsWith("WSD-"))
                {
                    ipAddress = ReadWsdPortIPAddress(portName);
                }
                else if(IsTcpIpPrinterPort(portName))
                {
                    // Returns directly, so the exit log below only records WSD and skipped ports.
                    return PortUtil.ReadTcpIpPortIpAddress(portName);
                }                
            }

            LoggerUtil.LogExit("ipAddress=" + ipAddress);

            return ipAddress;
        }

        internal static string ReadTcpIpPortIpAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            string ipAddress = string.Empty;
            try
            {
                // HostName may hold an IPv4 address, a host name or an IPv6 address. A colon is
                // taken to mean IPv6, and that value is passed through the shared formatter.
                ipAddress = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Monitors\\Standard TCP/IP Port\\Ports\\" + portName, "HostName");

                // Ipv6
                if (ipAddress.Contains(':'))
                {
                    ipAddress = CommonUtil.GetFormattedIpv6Address(ipAddress);
                }
            }
            catch (Exception ex)
            {
                // On failure the value stays empty, because the read is the first statement that
                // can throw.
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("ipAddress=" + ipAddress);

            return ipAddress;
        }

        /// <summary>
        /// Reads "LocationInformation" under "HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:{containerID}"
        /// value - http://10.55.188.224:80/hpdisco.xml#0
        /// "LocationInformation"="http://[fe80::20a:a04c:3d09:9c42]:80/hpdisco/services/Wsd.xml#0"
        /// </summary>
        /// <param name="portName"></param>
        internal static string ReadWsdPortIPAddress(string portName)
        {
            // Resolves the port to its container id first; an empty id ends the lookup without
            // touching the DAFWSDProvider key.
            LoggerUtil.LogEntry("portName=" + portName);

            string ipAddress = string.Empty;

            string containerID = PortUtil.GetWsdPortContainerId(portName);

            if (string.IsNullOrEmpty(containerID))
            {
                return ipAddress;
            }

            string regPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:uuid:" + containerID;
            try
            {
                //sample value - http://[fe80::20a:a04c:3d09:9c42]:80/hpdisco/services/Wsd.xml#0
                string ipData = RegistryUtil.GetRegistryValue(regPath, "LocationInformation");

                // A '[' in LocationInformation marks a bracketed IPv6 host, which is handed to the
                // IPv6 formatter.
                if (ipData.Contains("["))
                {
                    ipAddress = CommonUtil.GetFormattedIpv6Address(ipData);
                }
                else
                {
                    char[] charSeparators = new[] { '/', ':' };
                    ipAddress = ipData.Split(charSeparators)[3];
                }
            }
            catch (Exception ex)
            {
                ipAddress = string.Empty;
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("ipAddress=" + ipAddress);

            return ipAddress;
        }
        #endregion

        internal static bool IsTcpIpPrinterPort(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            bool isTcpIpPort = false;

            // USB and WSD names are rejected before the spooler's TCP/IP port list is fetched.
            if (string.IsNullOrEmpty(portName) || portName.ToLower().Contains("usb") || portName.ToLower().StartsWith("wsd-"))
            {
                return isTcpIpPort;
            }

            List<string> tcpIpPorts = PrintUtil.GetTcpIpPrinterPortsList();

            if (tcpIpPorts != null)
            {
                // Matching is exact and case-sensitive, and a null list or null entries give
                // false.
                foreach (string portNameStr in tcpIpPorts)
                {
                    if (portNameStr != null && portNameStr.Equals(portName))
                    {
                        isTcpIpPort = true;
                        break;
                    }
                }
            }

            LoggerUtil.LogExit($"isTcpIpPort={isTcpIpPort}");
            return isTcpIpPort;
        }

        /// <summary>
        /// The three port-name prefixes produced by GetIpOrHostNameForCreatePort.
        /// </summary>
        static string[] portPrefixes = new[] { "IPH_", "IP6_", "IP4_" };

        /// <summary>
        /// Picks the address for a new port and builds its name from RealDeviceData, checking in
        /// this order: an IPv6 device address, a pingable link-local IPv6 address, a pingable host
        /// name, and finally the IPv4 address. With ContainerId "abc" and address A, the fallback
        /// gives "IP4_abc_A". modelName is only logged. The out parameter is set on every path, and
        /// the exit log is written only on the fallback path.
        /// </summary>
        internal static string GetIpOrHostNameForCreatePort(DiagnosticsData diagnosticsData, string modelName, out string PortName)
        {
            LoggerUtil.LogEntry("modelName=" + modelName);

            string deviceIpAddress = diagnosticsData.RealDeviceData.IpAddress;
            string hostName = diagnosticsData.RealDeviceData.HostName;

            // If IPv6, IPv6_ContainerID
            if (deviceIpAddress.Contains(":"))
            {
                // A colon marks the device address as IPv6; it is used as it is, without a ping.
                PortName = "IP6_" + diagnosticsData.RealDeviceData.ContainerId;
                return deviceIpAddress;
            }

            // IPv6Local_ContainerID
            string ipv6LinkLocalAddress = XmlUtil.GetIpV6LinkLocalAddress(deviceIpAddress);

            // The link-local address is used only if it answers a ping; otherwise the code goes on
            // to the host name.
            if (!string.IsNullOrEmpty(ipv6LinkLocalAddress) && HttpUtil.Ping(ipv6LinkLocalAddress, 2))
            {
                PortName = "IP6_" + diagnosticsData.RealDeviceData.ContainerId;
                return ipv6LinkLocalAddress;
            }

            // If the hostName is pingable use it
            if (HttpUtil.Ping(hostName, 3))
            {
                PortName = "IPH_" + diagnosticsData.RealDeviceData.ContainerId;
                return hostName;
            }


            // IP_ContainerID_IP
            PortName = "IP4_" + diagnosticsData.RealDeviceData.ContainerId + "_" + deviceIpAddress;
            LoggerUtil.LogExit("deviceIpAddress=" + deviceIpAddress);

            return deviceIpAddress;
        }

        internal static bool CreateAndAssignPort(Issue issue, Device device, DiagnosticsData diagnosticsData)
        {
            LoggerUtil.LogEntry();
            bool result = false;

            // Runs before the port name is derived, because GetIpOrHostNameForCreatePort reads
            // diagnosticsData.RealDeviceData.
            diagnosticsData.UpdateDeviceData(device);

            // Update device information to user
            String message = Messages.ActionMessages[FixActionId.CheckDeviceOnline] +
                             " (Result: Found device [" + device.FullName + "] with IP [" + device.IpAddress + "]"; // Found device [FullName] with IP [IpAddress]

            // The device-found step is always reported as successful, since the caller already has
            // the device.
            issue.UpdateFixResultInfo(true, DetectedProblemId.PrinterStateOffline, FixActionId.CheckDeviceOnline, message);
            issue.UpdateFixResultInfo(device.IpAddress);

            // Get ipOrHostName and format the new portName
            String ipOrHostName;
            String newPortName;
            ipOrHostName = GetIpOrHostNameForCreatePort(diagnosticsData, device.FullName, out newPortName);
            LoggerUtil.LogInfo("ipOrHostName=" + ipOrHostName + ", newPortName=" + newPortName);

            // Create the port only if it does not exist
            if (!PrintUtil.CheckPortExists(newPortName))
            {
                bool portResult = PrintUtil.CreateTcpIpPort(newPortName, ipOrHostName);
                // "Result: Created [" + portMapRes.PortName + "] port"
                message = Messages.ActionMessages[FixActionId.CreateTcpIpPort] + $" (Result: Created [{newPortName}] port)";

                issue.UpdateFixResultInfo(portResult, DetectedProblemId.PrinterStateOffline, FixActionId.CreateTcpIpPort, message);
            }

            // If the print queue port name differs from detected port name, assign port to the queue
            if (!newPortName.ToLower().Equals(diagnosticsData.PrintQueueData.PortName.ToLower()))
            {
                // Assign the new port to the print queue
                result = SetPrinterPort(diagnosticsData.PrintQueueData, newPortName);

                // The new Port Name [portMapRes.PortName] has been assigned to the print queue
                message = Messages.ActionMessages[FixActionId.AssignNewPrinterPort] + $" (Portname [{newPortName}])";

                issue.UpdateFixResultInfo(result, DetectedProblemId.PrinterStateOffline, FixActionId.AssignNewPrinterPort, message);
            }

            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// Blank queue or target names return false. A target equal to the current port (ignoring
        /// case) returns true without calling the spooler. Otherwise the result of
        /// PrintUtil.SetPrinterPort is returned.
        /// </summary>
        internal static bool SetPrinterPort(PrintQueue queueData, string portName)
        {
            LoggerUtil.LogEntry($"[Portname ={portName}]");

            bool result = false;

            if (string.IsNullOrWhiteSpace(queueData.PortName) || string.IsNullOrWhiteSpace(portName))
            {
                return result;
            }

            if (portName.Equals(queueData.PortName, StringComparison.OrdinalIgnoreCase))
            {
                result = true;
                return result;
            }

            result = PrintUtil.SetPrinterPort(queueData.QueueName, portName);

            LoggerUtil.LogExit($"[result ={result}]");
            return result;
        }
    }
}
