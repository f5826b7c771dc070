/*
 * Finds network printers and Wi-Fi Direct printers by running a Windows DeviceWatcher for a
 * bounded time and collecting matches into static lists. GetDiscoveredPrintersList runs
 * DiscoverPrintersAsync, which starts a watcher whose Added handler, OnDeviceAdded, parses
 * addresses, merges duplicates through IsDeviceDuplicateOrInvalid and sets foundDevice when the
 * print queue given to the constructor appears. After discovery, each device gets time-limited
 * HTTP lookups for serial number, product number and IPv4 address. The Wi-Fi Direct path follows
 * the same start, poll and stop pattern with its own Added handler. The lists, the queue and
 * foundDevice are static, so every instance shares them and the last constructor call sets the
 * queue that is matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;
using Windows.Foundation;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    /// <summary>
    /// Class to find Web Services Discovery Devices
    /// </summary>
    internal class WsdDeviceProvider
    {
        /// <summary>
        /// Shared by all instances and created lazily on the first accepted device, so it stays
        /// null if nothing was ever added and callers can get null back.
        /// </summary>
        static List<Device> deviceList = null;
        /// <summary>
        /// Created lazily by the Wi-Fi Direct Added handler; holds only the name text after the
        /// last dash, not full device records.
        /// </summary>
        static List<string> WiFiDirectdeviceList = null;
        private static PrintQueue queueData = null;
        /// <summary>
        /// Text compared against each discovered container id to recognise the queue's own printer;
        /// the constructor may replace it with the queue's port name.
        /// </summary>
        private static string queueContainerId = "";
        /// <summary>
        /// Set by either Added handler to end the polling loop early, and reset to false after each
        /// discovery so the next run starts clean.
        /// </summary>
        private static bool foundDevice = false;
        /// <summary>
        /// Only the watcher from the most recent Start call is kept here, because each Start method
        /// clears the list first.
        /// </summary>
        private List<DeviceWatcher> deviceWatchers = new List<DeviceWatcher>();
        private TypedEventHandler<Windows.Devices.Enumeration.DeviceWatcher, Windows.Devices.Enumeration.DeviceInformation> handlerAdded;
        private TypedEventHandler<Windows.Devices.Enumeration.DeviceWatcher, Windows.Devices.Enumeration.DeviceInformationUpdate> handlerUpdated;
        private TypedEventHandler<Windows.Devices.Enumeration.DeviceWatcher, Windows.Devices.Enumeration.DeviceInformationUpdate> handlerRemoved;
        private TypedEventHandler<Windows.Devices.Enumeration.DeviceWatcher, object> handlerEnumCompleted;
        private TypedEventHandler<Windows.Devices.Enumeration.DeviceWatcher, object> handlerStopped;

        /// <summary>
        /// Properties the watcher is asked to load for each endpoint; OnDeviceAdded reads
        /// DeviceAddress from these.
        /// </summary>
        private string[] requestedProperties = new string[]
                                                 {
                                                     "System.Devices.Aep.DeviceAddress", //IPv4 address, IPv6 address, or hostname, if available
                                                    "System.Devices.Aep.Category",  //Should be "Printer"
                                                    "System.Devices.Aep.ContainerId",// container id, which is sometimes missing from legacy devices
                                                    "System.Devices.Aep.Manufacturer", // manufacturer via WSD
                                                    "System.Devices.Aep.ModelName", // model number via WSD
                                                    "System.Devices.Aep.IsConnected"  //is device connected
                                                 };
        /// <summary>
        /// Initializes the provider for the given print queue.
        /// </summary>
        /// <param name="printQueue"></param>
        public WsdDeviceProvider(PrintQueue printQueue)
        {
            // Both values go into static fields, so building a second provider changes what every
            // existing instance matches against.
            deviceWatchers = new List<DeviceWatcher>();
            queueData = printQueue;
            if (queueData != null)
            {
                queueContainerId = queueData.QueueContainerId;

                // A non-blank PrinterOfflineFixPortName wins over the container id, so matching
                // then runs against the port name text.
                if (!string.IsNullOrWhiteSpace(queueData.PrinterOfflineFixPortName))
                {
                    queueContainerId = queueData.PrinterOfflineFixPortName;
                }
            }
        }

        /// <summary>
        /// Gets the discover wi fi direct devices list.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetDiscoverWiFiDirectDevicesList()
        {
            LoggerUtil.LogEntry();
            // The list is emptied in place rather than replaced, so a reference a caller kept from
            // a previous run is cleared too.
            WiFiDirectdeviceList?.Clear();
            // Task.Run plus Wait blocks the caller until discovery ends, which takes at most about
            // two polling rounds of three seconds.
            var task = Task.Run(async () => await DiscoverWiFiDirectDevicesAsync());
            task.Wait();
            LoggerUtil.LogExit();
            // Returns the shared static list, which is null when no matching Wi-Fi Direct device
            // was ever seen.
            return WiFiDirectdeviceList;
        }

        /// <summary>
        /// Gets the discover printers list.
        /// </summary>
        /// <returns></returns>
        internal List<Device> GetDiscoveredPrintersList()
        {
            LoggerUtil.LogEntry();
            // Clears the shared list so only devices seen in this run are enriched and returned.
            deviceList?.Clear();

            // Blocks until the watcher has run; DiscoverPrintersAsync waits up to about fifteen
            // seconds unless the queue's device shows up first.
            var task = Task.Run(async () => await DiscoverPrintersAsync());
            task.Wait();

            var deviceInfoPostUpdate = "Detected WSD Printers:";
            int deviceNo = 0;
            if (deviceList != null)
            {
                // Each device gets up to three bounded lookups of 5, 10 and 5 seconds, so one
                // unresponsive device can add about twenty seconds to this method.
                for(int i = 0; i < deviceList.Count; i++)
                {
                    var serialNumber = string.Empty;
                    var productNumber = string.Empty;

                    //Assigning task for fetching the serial number and product number
                    var tokenSourceForIpToSerialNoAndProdNoTask = new CancellationTokenSource();
                    CancellationToken ctIpToSerialNoAndProdNoTask = tokenSourceForIpToSerialNoAndProdNoTask.Token;

                    // Device is a reference type here, so writes through wsdDevice, including the
                    // IPv4 address set inside the task below, land in the list entry.
                    var wsdDevice = deviceList[i];
                    // Wait(5000) returns false when the lookup has not finished in five seconds;
                    // the loop then logs and moves on with whatever values are in the locals.
                    if (!Task.Run(() =>
                    {

                        HttpUtil.GetSerialNumberAndProductNumber(wsdDevice.IpAddress, out serialNumber, out productNumber);                       
                        
                    }, ctIpToSerialNoAndProdNoTask).Wait(5000))
                    {
                        tokenSourceForIpToSerialNoAndProdNoTask.Cancel();
                        LoggerUtil.LogInfo("Unable to retrieve serial number and product number from GetSerialNumberAndProductNumber=" + wsdDevice.IpAddress + ",cancelling the tsak");
                    }

                    //Assigning task for fetching the serial number if serialnumber is null
                    var tokenSourceForIpToSerialNoTask = new CancellationTokenSource();
                    CancellationToken ctIpToSerialNoTask = tokenSourceForIpToSerialNoTask.Token;
                    // The second source is tried only when the first gave no serial number; the
                    // product number from it then replaces the earlier one as well.
                    if (String.IsNullOrEmpty(serialNumber))
                    {
                        Dictionary<string, string> productInformation = new Dictionary<string, string>();
                        if (!Task.Run(() => {

                            HttpUtil.GetProductInformation(wsdDevice.IpAddress, out productInformation);
                            // Only a non-null dictionary is read, and its SerialNumber and
                            // ProductNumber entries are taken as given.
                            if (productInformation != null)
                            {

                                serialNumber = productInformation["SerialNumber"];
                                productNumber = productInformation["ProductNumber"];
                            }
                        }, ctIpToSerialNoTask).Wait(10000))
                        {
                            tokenSourceForIpToSerialNoTask.Cancel();
                            LoggerUtil.LogInfo("Unable to retrieve serial number and product number from GetProductInformation IPAddress=" + wsdDevice.IpAddress + ",cancelling the tsak");
                        }
                    }

                    //Assigning task for fetching the IP4V address if ipaddress contains ":"
                    var tokenSource = new CancellationTokenSource();
                    CancellationToken ct = tokenSource.Token;
                    if (!Task.Run(() =>
                    {
                        // A colon marks an IPv6 address; the IPv4 lookup runs only when no IPv4
                        // address was found during discovery.
                        if (wsdDevice.Ipv6Address.Contains(":") && string.IsNullOrWhiteSpace(wsdDevice.Ipv4Address))
                        {
                            string ipAddress;
                            HttpUtil.GetIPAddressfromLedm(wsdDevice.Ipv6Address, out ipAddress);
                            // An empty result keeps the existing Ipv4Address instead of blanking
                            // it.
                            if (!String.IsNullOrEmpty(ipAddress))
                            {
                                wsdDevice.Ipv4Address = ipAddress;
                            }
                        }

                    }, ct).Wait(5000))
                    {
                        tokenSource.Cancel();
                        LoggerUtil.LogInfo("Unable to retrieve IPV4 Address from Ipv6Address=" + wsdDevice.IpAddress + ",cancelling the tsak");
                    }

                    // Only non-empty values are written, so a failed lookup never erases a number
                    // already on the device.
                    if (!string.IsNullOrEmpty(serialNumber))
                    {
                        deviceList[i].SerialNumber = serialNumber;
                    }
                    if (!string.IsNullOrEmpty(productNumber))
                    {
                        deviceList[i].ProductNumber = productNumber;
                    }

                    // Builds one log block per device, numbered from 1 by the pre-increment of
                    // deviceNo, and written once after the loop.
                    deviceInfoPostUpdate += String.Format("\r\n\t=====> Network Device # {0}\r\n", ++deviceNo);
                    deviceInfoPostUpdate += "\t=====> ModelName = " + wsdDevice.ModelName + "\r\n";
                    deviceInfoPostUpdate += "\t=====> SerialNumber = " + wsdDevice.SerialNumber + "\r\n";
                    deviceInfoPostUpdate += "\t=====> ProductNumber = " + wsdDevice.ProductNumber + "\r\n";
                    deviceInfoPostUpdate += "\t=====> IPAddress = " + wsdDevice.IpAddress + "\r\n";
                    deviceInfoPostUpdate += "\t=====> IP4Address = " + wsdDevice.Ipv4Address + "\r\n";
                    deviceInfoPostUpdate += "\t=====> IP6Address = " + wsdDevice.Ipv6Address + "\r\n";
                    deviceInfoPostUpdate += "\t=====> HostName = " + wsdDevice.HostName + "\r\n";
                    deviceInfoPostUpdate += "\t=====> MdnsHostName = " + wsdDevice.MdnsHostName + "\r\n";
                    deviceInfoPostUpdate += "\t=====> UUID = " + wsdDevice.ContainerId + "\r\n";
                }
            }
            LoggerUtil.LogMultiLineInfo(deviceInfoPostUpdate);
            LoggerUtil.LogExit();
            return deviceList;
        }



        /// <summary>
        /// Discovers the printers.
        /// </summary>
        /// <returns></returns>
        internal async Task<List<Device>> DiscoverPrintersAsync()
        {
            LoggerUtil.LogEntry();
            // Five rounds of checking then waiting three seconds give a ceiling of about fifteen
            // seconds of watching.
            int maxRetries = 5;

            StartWatcher();

            for (; maxRetries > 0; maxRetries--)
            {
                // foundDevice is set only when the print queue's own device is seen, so without a
                // queue the loop always runs all five rounds.
                if (foundDevice)
                    break;
                await Task.Delay(3000);
            }

            // The watcher is stopped whatever the outcome, and only devices reported before this
            // point are in the list.
            StopWatcher();
            foundDevice = false;
            LoggerUtil.LogExit();
            return deviceList;
        }

        /// <summary>
        /// Discovers the wi fi direct devices asynchronous.
        /// </summary>
        /// <returns></returns>
        internal async Task<List<string>> DiscoverWiFiDirectDevicesAsync()
        {
            LoggerUtil.LogEntry();
            // Two rounds of three seconds; the first Wi-Fi Direct name that passes the filter ends
            // the wait early.
            int maxRetries = 2;

            StartWiFiDirectWatcher();

            for (; maxRetries > 0; maxRetries--)
            {
                if (foundDevice)
                    break;
                await Task.Delay(3000);
            }

            StopWiFiDirectWatcher();
            foundDevice = false;
            LoggerUtil.LogExit();
            return WiFiDirectdeviceList;
        }

        /// <summary>
        /// Returns true when the caller must not add a new entry: the container id is empty, an
        /// existing entry matches, or the address is empty. A match updates the existing entry in
        /// place.
        /// </summary>
        private bool IsDeviceDuplicateOrInvalid(string containerID, string ipAddress, string ipv4Address, string ipv6Address, string hostName, string mdnsHostName)
        {
            bool isDuplicate = false;
            if (string.IsNullOrEmpty(containerID))
            {
                isDuplicate = true;
                return isDuplicate;
            }
            // A null list means nothing was found yet, so the loop sees an empty sequence and
            // falls through to the address check.
            var devices = deviceList ?? Enumerable.Empty<Device>();
            foreach (Device device in devices)
            {
                // A container id match merges addresses, and a non-empty IPv6 address replaces
                // IpAddress, so a device seen over both families ends up keyed on IPv6.
                if (device.ContainerId.Equals(containerID))
                {
                    if (string.IsNullOrEmpty(device.IpAddress))
                    {
                        device.IpAddress = ipAddress;
                    }
                    if (!string.IsNullOrEmpty(ipv6Address))
                    {
                        device.IpAddress = ipv6Address;
                        device.Ipv6Address = ipv6Address;
                    }
                    if (!string.IsNullOrEmpty(ipv4Address))
                    {
                        device.Ipv4Address = ipv4Address;
                    }
                    // The longer host name is kept; for example a stored "npi1" is replaced by
                    // "npi1a2b3c" but not by "npi".
                    if (!string.IsNullOrEmpty(hostName) && hostName.Length > device.HostName.Length)
                    {
                        device.HostName = hostName;
                    }
                    if (!string.IsNullOrEmpty(mdnsHostName) && !mdnsHostName.Equals(device.MdnsHostName))
                    {
                        device.MdnsHostName = mdnsHostName;
                    }
                    isDuplicate = true;
                    break;
                }
                else if (!string.IsNullOrEmpty(device.Ipv6Address) && device.Ipv6Address.Equals(ipv6Address))
                {
                    if (!string.IsNullOrEmpty(hostName) && hostName.Length > device.HostName.Length)
                    {
                        device.HostName = hostName;
                    }
                    isDuplicate = true;
                    break;
                }
                else if (!string.IsNullOrEmpty(device.Ipv4Address) && device.Ipv4Address.Equals(ipv4Address))
                {
                    if (!string.IsNullOrEmpty(hostName) && hostName.Length > device.HostName.Length)
                    {
                        device.HostName = hostName;
                    }
                    isDuplicate = true;
                    break;
                }
            }

            // An entry with no address is never added, even if no existing device matched.
            if (string.IsNullOrEmpty(ipAddress))
            {
                isDuplicate = true;
            }

            return isDuplicate;
        }

        /// <summary>
        /// Only Added events do work; they run on watcher threads and write to the shared static
        /// list and flag.
        /// </summary>
        private async void OnDeviceAdded(Windows.Devices.Enumeration.DeviceWatcher watcher, DeviceInformation deviceInfo)
        {
            // Endpoints whose name lacks this substring are ignored entirely.
            if (deviceInfo.Name.Contains("HP"))
            {
                try
                {
                    // The address is lowercased so the IPv6 and link-local prefix checks below
                    // compare case-insensitively.
                    string ipAddress = CommonUtil.ReadDeviceInfoPropertyStringValue(deviceInfo, "System.Devices.Aep.DeviceAddress").ToLower();
                    var modelName = CommonUtil.ExtractModelNameAndHostName(deviceInfo.Name, out string hostName, out string mdnsHostName);
                    // The full endpoint id is kept as the container id unless it holds a '#', in
                    // which case the segment after it is used.
                    string containerId = deviceInfo.Id.ToLower();
                    LoggerUtil.LogInfo("==>["+deviceInfo.Name+"] ["+ ipAddress + "] [" + hostName + "] [" + mdnsHostName + "] [" + modelName + "] [" + deviceInfo.Id + "]");

                    string ipv4 = "";
                    string ipv6 = "";

                    //Ipv6 case
                    if (ipAddress.Contains(":631"))
                    {
                        // For endpoint addresses that contain ":631", only the part between "://"
                        // and ":631" is kept.
                        ipAddress = CommonUtil.TryGetSubstring(ipAddress,"://", ":631");
                              
                    }
                    // Any colon left after that means IPv6; otherwise the whole value is stored as
                    // the IPv4 address.
                    if (ipAddress.Contains(':'))
                    {        
                        ipAddress = CommonUtil.GetFormattedIpv6Address(ipAddress);
                        // Addresses that do not already start with the "[fe80:" link-local prefix
                        // are passed to XmlUtil.GetIpV6LinkLocalAddress before being stored.
                        if (!ipAddress.ToLower().StartsWith("[fe80:"))
                        {                                
                            ipAddress = XmlUtil.GetIpV6LinkLocalAddress(ipAddress);                                
                        }
                        ipv6 = ipAddress;
                    }
                    else
                    {
                        ipv4 = ipAddress;
                    }

                    //Extract container id from device Info of USB
                    if (containerId.Contains('#'))
                    {
                        // Any exception while splitting or stripping the prefixes leaves
                        // containerId as it was at that point.
                        try
                        {                            
                            containerId = containerId.Split('#')[1];
                            containerId = containerId.Replace("urn:", "");
                            containerId = containerId.Replace("uuid:", "");
                        }
                        catch (Exception)
                        {                            
                        }
                    }
                    
                    //Remove duplicate device from dDevice list
                    if (!IsDeviceDuplicateOrInvalid(containerId, ipAddress, ipv4, ipv6, hostName, mdnsHostName))
                    {
                        // The list is created on the first accepted device, which is why readers
                        // must allow for null.
                        deviceList = (deviceList == null) ? new List<Device>() : deviceList;
                        deviceList.Add(new Device { ContainerId = containerId, FullName = deviceInfo.Name, ModelName = modelName, IpAddress = ipAddress, Ipv4Address = ipv4, Ipv6Address = ipv6, HostName = hostName, MdnsHostName = mdnsHostName, ConnectionType = DeviceConnectionType.Network });
                    }

                    // The queue check needs both an IPv6 address and a host name, so a device seen
                    // only over IPv4 never ends the wait early.
                    if (queueData != null && !string.IsNullOrWhiteSpace(ipv6) && !string.IsNullOrWhiteSpace(hostName))
                    {
                        // Matches when the queue's container id or port text contains this
                        // container id, or the queue name contains the host name, both
                        // case-insensitive.
                        if (queueContainerId.ToLower().Contains(containerId) || queueData.QueueName.ToLower().Contains(hostName.ToLower()))
                        {
                            LoggerUtil.LogInfo("=====> Found a device [" + deviceInfo.Name + "] [" + hostName + "] [" + ipAddress + "] online.");
                            foundDevice = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure for one endpoint is logged and skipped so the watcher keeps
                    // reporting the rest.
                    LoggerUtil.LogException(e);                    
                }
            }
        }

        public void StartWatcher()
        {
            // Clears the list without stopping earlier watchers; StopWatcher must be called first
            // so nothing started before is lost.
            deviceWatchers.Clear();
            handlerAdded = new TypedEventHandler<DeviceWatcher, DeviceInformation>(OnDeviceAdded);


            // The Updated, Removed, EnumerationCompleted and Stopped handlers do nothing; only
            // Added changes state.
            handlerUpdated = new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(
                async (watcher, deviceInfoUpdate) =>
                {
                });

            handlerRemoved = new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(
                async (watcher, deviceInfoUpdate) =>
                {
                });

            handlerEnumCompleted = new TypedEventHandler<DeviceWatcher, object>(
                async (watcher, obj) =>
                {
                });

            handlerStopped = new TypedEventHandler<DeviceWatcher, object>(
                async (watcher, obj) =>
                {
                });

            // With an empty selector and this kind, the watcher reports every association endpoint
            // service and loads requestedProperties for each.
            const DeviceInformationKind deviceKind = DeviceInformationKind.AssociationEndpointService;

            var deviceWatcher = DeviceInformation.CreateWatcher(
            string.Empty,
            requestedProperties,
            deviceKind);

            // Keeping the watcher here is what lets StopWatcher detach and stop it later.
            deviceWatchers.Add(deviceWatcher);

            // Register event handlers before starting the watcher.
            deviceWatcher.Added += handlerAdded;
            // All handlers are attached before Start so no early Added event is missed.
            deviceWatcher.Updated += handlerUpdated;
            deviceWatcher.Removed += handlerRemoved;
            deviceWatcher.EnumerationCompleted += handlerEnumCompleted;
            deviceWatcher.Stopped += handlerStopped;

            // Start the watcher.
            deviceWatcher.Start();
        }

        /// <summary>
        /// Detaches from every kept watcher and stops those still running.
        /// </summary>
        public void StopWatcher()
        {
            foreach (var deviceWatcher in deviceWatchers)
            {
                // Unregister the event handlers.
                deviceWatcher.Added -= handlerAdded;
                deviceWatcher.Updated -= handlerUpdated;
                deviceWatcher.Removed -= handlerRemoved;
                deviceWatcher.EnumerationCompleted -= handlerEnumCompleted;

                // Stop the watcher.
                if (DeviceWatcherStatus.Started == deviceWatcher.Status |
                    DeviceWatcherStatus.EnumerationCompleted == deviceWatcher.Status)
                {
                    deviceWatcher.Stop();
                }
            }
        }

        /// <summary>
        /// Starts the wi fi direct watcher.
        /// </summary>
        public void StartWiFiDirectWatcher()
        {
            // Shares deviceWatchers and the handler fields with StartWatcher, so the two kinds of
            // discovery must not overlap.
            LoggerUtil.LogEntry();
            deviceWatchers.Clear();
            handlerAdded = new TypedEventHandler<DeviceWatcher, DeviceInformation>(
                async (watcher, deviceInfo) =>
                {
                    // Accepts only names that start with "DIRECT-" and contain the filtered
                    // substring, both checked in upper case.
                    if (!string.IsNullOrEmpty(deviceInfo.Name) && deviceInfo.Name.ToUpper().StartsWith("DIRECT-") && deviceInfo.Name.ToUpper().Contains("HP"))
                    {
                        WiFiDirectdeviceList = (WiFiDirectdeviceList == null) ? new List<string>() : WiFiDirectdeviceList;

                        // Keeps the text after the last dash; for a name such as "DIRECT-12-Name",
                        // "Name" is stored.
                        var modelName = deviceInfo.Name.Substring(deviceInfo.Name.LastIndexOf("-") + 1);

                        WiFiDirectdeviceList.Add(modelName);
                        // The first accepted name ends the wait in DiscoverWiFiDirectDevicesAsync
                        // early.
                        foundDevice = true;
                    }
                });

            handlerUpdated = new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(
                async (watcher, deviceInfoUpdate) =>
                {
                });

            handlerRemoved = new TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(
                async (watcher, deviceInfoUpdate) =>
                {
                });

            handlerEnumCompleted = new TypedEventHandler<DeviceWatcher, object>(
                async (watcher, obj) =>
                {
                });

            handlerStopped = new TypedEventHandler<DeviceWatcher, object>(
                async (watcher, obj) =>
                {
                });

            // The selector limits the watcher to Wi-Fi Direct association endpoints, and one Wi-Fi
            // Direct property is asked for.
            var deviceWatcher = DeviceInformation.CreateWatcher(
            WiFiDirectDevice.GetDeviceSelector(WiFiDirectDeviceSelectorType.AssociationEndpoint),
            new string[] { "System.Devices.WiFiDirect.InformationElements" }
            );

            deviceWatchers.Add(deviceWatcher);

            // Register event handlers before starting the watcher.
            deviceWatcher.Added += handlerAdded;
            // Handlers are attached before Start, as in StartWatcher, so no early Added event is
            // missed.
            deviceWatcher.Updated += handlerUpdated;
            deviceWatcher.Removed += handlerRemoved;
            deviceWatcher.EnumerationCompleted += handlerEnumCompleted;
            deviceWatcher.Stopped += handlerStopped;

            // Start the watcher.
            deviceWatcher.Start();
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Stops the wi fi direct watcher.
        /// </summary>
        public void StopWiFiDirectWatcher()
        {
            LoggerUtil.LogEntry();

            // Same teardown as StopWatcher; it acts on whatever watcher the latest Start call left
            // in deviceWatchers.
            foreach (var deviceWatcher in deviceWatchers)
            {
                // Unregister the event handlers.
                deviceWatcher.Added -= handlerAdded;
                deviceWatcher.Updated -= handlerUpdated;
                deviceWatcher.Removed -= handlerRemoved;
                deviceWatcher.EnumerationCompleted -= handlerEnumCompleted;

                // Stop the watcher.
                if (DeviceWatcherStatus.Started == deviceWatcher.Status |
                    DeviceWatcherStatus.EnumerationCompleted == deviceWatcher.Status)
                {
                    deviceWatcher.Stop();
                }
            }
            LoggerUtil.LogExit();
        }
    }
}
