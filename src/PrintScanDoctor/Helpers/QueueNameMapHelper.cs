using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Maps a printer serial number to an installed print queue name. It tries WSD discovery, then
    /// Function Discovery, then matching the queue port by address or host name, then USB
    /// enumeration entries. Every step writes its outcome into the response object it is given.
    /// </summary>
    internal static class QueueNameMapHelper
    {
        /// <summary>
        /// This call uses WS-Discovery
        /// to discover whether printer that we retrieved from 
        /// Serial number using Port 5357 is discoverable using WSD API.
        /// If same printer responds to the probe request and its 
        /// serial number matches the one which we are testing with
        /// then the response from this API should be same printer and would contain its UUId.
        /// </summary>
        /// <param name="serialNum"></param>
        /// <returns></returns>
        internal static Device DiscoverWSDPrinterMatchingSerialNumber(string serialNum)
        {
            LoggerUtil.LogEntry(' ');

            Device device = null;
            try
            {
                PrintQueue queue = new PrintQueue();
                queue.serialNumber = serialNum;
                // A null serial throws here and is caught below, so the method logs the exception
                // and returns null instead of failing the caller.
                serialNum = serialNum.ToLower();
                if (!string.IsNullOrWhiteSpace(serialNum))
                {
                    WsdDeviceProvider deviceInfoProcessor = new WsdDeviceProvider(queue);
                    List<Device> devices = deviceInfoProcessor.GetDiscoveredPrintersList();
                    if (null != devices)
                    {
                        // The match is a case-insensitive substring test, and the first hit wins.
                        // For example, input "abc123" also matches a device reporting "XABC1234".
                        // Devices with a blank serial are skipped so ToLower is never called on
                        // null.
                        device = devices.FirstOrDefault((printer) => !string.IsNullOrWhiteSpace(printer.SerialNumber)
                                            && printer.SerialNumber.ToLower().Contains(serialNum));
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            if (null != device)
            {
             LoggerUtil.LogInfo("detected WSD Device UUid=" + device.ContainerId + ", serial num = "+ device.SerialNumber);
            }
            else
            {
                LoggerUtil.LogInfo("No devcies Found");
            }

            LoggerUtil.LogExit(' ');

            return device;

        }

        /// <summary>
        /// using serial number find the ip address, find UUID endpoint id using FD call and then 
        /// match the uuid against the uuid in HKLM/CurrentControlSet/Control/Print/Printers/DeviceInstanceId of CCSet
        /// 
        /// To cater for usb device or air print devices where ip address or hostname are not applicable,
        /// we will retrieve container id from the USB instance id and then check the match with Instance Id from 
        /// print queue
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="response"></param>
        public static void RetrievePrintQueueNamefromSerialNumber(string serialNumber, PsdrRetrievePrintQueueNameResponse response)
        {
            LoggerUtil.LogEntry(' ');
            String UUId = null;
            string ipAddress = null;
            string hostName = null;
            
            try
            {
                LoggerUtil.LogEntry("serialNumber=" + serialNumber);

                // The length check runs before Trim, so surrounding whitespace counts toward the
                // 6-character minimum. For example, " ab12 " has length 6 and passes, then becomes
                // "ab12".
                if (string.IsNullOrWhiteSpace(serialNumber) || serialNumber.Length < 6)
                {
                    response.Result = RetrievePrintQueueNameResult.InputSerialNumberInvalid;
                    return;

                }

                serialNumber = serialNumber.Trim();

                // In USB device case, Ip address is 0.0.0.0 and hostname is empty
                // The only way to map the serial number to Print Queue by making a WSD call and retrieving the UUId and 
                // see which container id maps to UUId
                // Discover Devices, this call uses WSD using Port 5357
                Device device = null;
                device = DiscoverWSDPrinterMatchingSerialNumber(serialNumber);
                if (null != device)
                {
                    UUId = device.ContainerId;
                    ipAddress = device.IpAddress;
                    hostName = device.HostName; 
                    LoggerUtil.LogInfo("Serial Number Match found from WSD UUid =" + device.ContainerId + ", Model name = " + device.ModelName + ", ipAddress = " + ipAddress +", hostName = " + hostName);
                }

                Dictionary<string, string> printerInformation = null;
                if (string.IsNullOrWhiteSpace(UUId))
                {
                    // This call uses Function Discovery, Serial number matching yields
                    // the UUId as a result
                    LoggerUtil.LogInfo("Using Function Discovery API for Serial Number Match");
                    InstallDeviceUtil deviceUtil = new InstallDeviceUtil(string.Empty);
                    printerInformation = deviceUtil.GetPrinterInfofromSerialNumber(serialNumber);

                    if (null != printerInformation)
                    {
                        // Dictionary indexers throw KeyNotFoundException when a key is absent.
                        // That exception is caught by the outer handler, which clears
                        // PrintQueueName and skips all later fallbacks.
                        UUId = printerInformation["UUId"];
                        ipAddress = printerInformation["ipAddress"];
                        hostName = CommonUtil.ExtractHostNameFromModelName(printerInformation["printerName"]);

                    }
                    LoggerUtil.LogInfo("UUid from Function Discovery=" + UUId + ", ipAddress = " + ipAddress + ", hostName = " + hostName);

                }

                if (!string.IsNullOrWhiteSpace(UUId))
                {
                    // The UUID is lowercased so it can be compared with the lowercased ContainerID
                    // below. That makes the registry match case-insensitive.
                    UUId = UUId.ToLower();

                    //from the end of device UUID
                    // eg: UUID = uuid:9E6C5247-E73E-1F14-6E98-001B788EB3B2 we need only 9E6C5247-E73E-1F14-6E98-001B788EB3B2
                    int index = UUId.LastIndexOf(':');
                    if (-1 != index)
                    {
                        // Everything up to and including the last colon is dropped. Without a
                        // colon the value is used unchanged.
                        UUId = UUId.Substring(index + 1);
                    }
   
                    //find the printer's UUID in HKLM/CurrentControlSet/Control/Print/Printers/DeviceInstanceId
                    List<string> printQueueList = PrintScanDoctor.GetInstalledPrintQueues();

                    // find the first print queue that belongs to a printer with the given UUId
                    response.PrintQueueName = printQueueList.FirstOrDefault((queue) =>
                    {
                        bool queueMatchesPrinter = false;
                        try
                        {
                            //find the printer's UUID in 
                            //HKLM/CurrentControlSet/Control/Print/Printers/\<printer name>\PnPData\DeviceInstanceId
                            string printerRegistryKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + queue + @"\PnPData";
                            if (RegistryUtil.CheckRegistryKeyPathExists(printerRegistryKeyPath))
                            {
                                //Device Instance Id stores the container Id as well GUID as suffix, so lets get the device instance id
                                string deviceInstanceId = RegistryUtil.GetRegistryValue(printerRegistryKeyPath,
                                        "DeviceInstanceId");
                                // DeviceInstanceId is a path relative to the Enum key, so it is
                                // appended to form the device node's key.
                                string registryPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + deviceInstanceId;
                                if (RegistryUtil.CheckRegistryKeyPathExists(registryPath)
                                    &&
                                    RegistryUtil.GetRegistryValue(registryPath,
                                        "ContainerID").ToLower().Contains(UUId))
                                {
                                    queueMatchesPrinter = true;
                                    response.Result = RetrievePrintQueueNameResult.Success;
                                }
                            }                            
                        }catch(Exception e)
                        {
                            // A failure while reading one queue's keys only rejects that queue;
                            // the scan goes on to the next one.
                            queueMatchesPrinter = false;
                            LoggerUtil.LogError(e.Message);
                        }
                            
                        return queueMatchesPrinter;
                    }); 
                    // Falls back to matching the port by address or host name only when no queue's
                    // container matched the UUID.
                    if(null == response.PrintQueueName)
                    {
                       
                        LoggerUtil.LogInfo("Checking the match with device info IpAddress=" + ipAddress + ", HostName" + hostName);
                        CheckHostNameOrIpMatchWithTcpPort(response, serialNumber, ipAddress, hostName);
                    }

                    if (null == response.PrintQueueName)
                    { //unable to retrieve printqueue name
                      //using serial number derived uuid no printer found
                        LoggerUtil.LogInfo("discovered device but still could not map print queue name");
                        // DetectedbutQueueMappingFailed is set here, but the USB lookup below may
                        // still replace it with Success.
                        response.Result = RetrievePrintQueueNameResult.DetectedbutQueueMappingFailed;

                    }
                }
                else
                {
                    //usig serial number derived uuid no printer found
                    response.Result = RetrievePrintQueueNameResult.DetectionFailed;
                }

                // USB device or virtual printer using usbscan i.e 127.0.0.1:2222  etc", where management UI is not supported
                // UUId is not found from Io port or hostname
                if (null == response.PrintQueueName)
                {

                    // The USB lookup runs after both DetectionFailed and
                    // DetectedbutQueueMappingFailed. It is the last chance to find a queue; it
                    // changes Result to DetectedbutQueueMappingFailed when it finds the USB
                    // instance of the serial, and to Success only when it finds a queue.
                    GetPrintQueueNamefromSerialNumberforUsbDevice(serialNumber, response);

                }


            }
            catch (Exception e)
            {
                // Result keeps whatever value was last assigned before the exception; only the
                // queue name is cleared.
                response.PrintQueueName = null;
                LoggerUtil.LogError(e.Message);
            }

            LoggerUtil.LogInfo("Print Queue name Based on Serial Number= " + response.PrintQueueName);
            LoggerUtil.LogExit(' ');

            return;
        }

        private static void CheckHostNameOrIpMatchWithTcpPort(PsdrRetrievePrintQueueNameResponse response, String serialNumber, string ipAddress, string hostName)
        {
            LoggerUtil.LogEntry("serialNumber=" + serialNumber + ", ipAddress="+ ipAddress + ", hostName="+ hostName);
            // Both values are required. If either is empty, none of the port checks run, including
            // the one that compares against the serial number.
            if (string.IsNullOrEmpty(ipAddress) || string.IsNullOrEmpty(hostName))
            {
                response.PrintQueueName = null;
                return;
            }

            try { 
            List<string> printQueueList = PrintQueueHelper.GetInstalledPrintQueues();
            // if UUId is not found, use ipAddress or hostName to search through
            // the port of print queue, which might contain it
            response.PrintQueueName = printQueueList.FirstOrDefault((queue) =>
            {
                bool queueMatchesPrinter = false;
                try
                {
                    string printerRegistryKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + queue;
                    if (RegistryUtil.CheckRegistryKeyPathExists(printerRegistryKeyPath))
                    {
                        string port = RegistryUtil.GetRegistryValue(printerRegistryKeyPath,
                                "Port");
                        LoggerUtil.LogInfo("Read port info for queue=" + queue + ", port=" + port);
                        if (!string.IsNullOrEmpty(port))
                        {
                            // match if port contains either the ipAddress or hostname
                            if (port.Contains(ipAddress) || port.Contains(hostName) || port.Contains(serialNumber))
                            {
                                queueMatchesPrinter = true;
                                response.Result = RetrievePrintQueueNameResult.Success;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    queueMatchesPrinter = false;
                    LoggerUtil.LogError(e.Message);
                }

                return queueMatchesPrinter;
            });
            if (null == response.PrintQueueName)
                {
                    // A second pass compares each port against the address list that XmlUtil
                    // returns for this IP. It runs only if the direct comparison found nothing.
                    List<string> ipList = XmlUtil.GetIPAddressesFromLEDM(ipAddress);

                    response.PrintQueueName = printQueueList.FirstOrDefault((queue) =>
                    {
                        bool isMatchingQueue = false;
                        try
                        {
                            string printerRegistryKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + queue;
                            if (RegistryUtil.CheckRegistryKeyPathExists(printerRegistryKeyPath))
                            {
                                string port = RegistryUtil.GetRegistryValue(printerRegistryKeyPath,
                                        "Port");
                                LoggerUtil.LogInfo("Read port info for queue=" + queue + ", port=" + port);
                                if (!string.IsNullOrEmpty(port))
                                {
                                    // ForEach does not stop early. Further matches for the same
                                    // port just set the flag to true again.
                                    ipList.ForEach((ip) =>
                                    {
                                        if (port.Contains(ip))
                                        {
                                            isMatchingQueue = true;
                                            response.Result = RetrievePrintQueueNameResult.Success;
                                        }
                                    });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            isMatchingQueue = false;
                            LoggerUtil.LogError(e.Message);
                        }
                        return isMatchingQueue;
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure in the lookup or scan leaves no queue name; Result keeps its
                // previous value.
                response.PrintQueueName = null;
                LoggerUtil.LogError(ex.Message);
             }
    }

        /// <summary>
        /// For USB devices using serial number find the instance id that contains VID_03F0, the find container id using 
        /// instance id and then find the printqueue using the container id
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="response"></param>
        private static void GetPrintQueueNamefromSerialNumberforUsbDevice(string serialNumber,
    PsdrRetrievePrintQueueNameResponse response)
        {
            LoggerUtil.LogEntry(' ');

            try
            {
                 //Identifying the Container ID using the Device Serial Number
                string containerId = null;
                List<string> hwIds = RegistryUtil.GetRegistrySubKeys(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\");
                if (null != hwIds && 0 < hwIds.Count)
                {
                    // Only USB hardware-ID subkeys containing this token are searched; all others
                    // are discarded before either pass.
                    hwIds = hwIds.FindAll((hwid) => hwid.Contains("VID_03F0"));
                    // check if serial number exist
                    hwIds.Any((hwId) =>
                    {
                        bool serialNumberFound = false;
                        try
                        {
                            string registryPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\" + hwId + "\\" + serialNumber;
                            if (RegistryUtil.CheckRegistryKeyPathExists(registryPath))
                            {
                                containerId = RegistryUtil.GetRegistryValue(registryPath,
                                    "ContainerID");
                                LoggerUtil.LogInfo("Retrieved container Id from usb instance, containerId=" + containerId);
                                serialNumberFound = true;
                                response.Result = RetrievePrintQueueNameResult.DetectedbutQueueMappingFailed;

                            }
                        }
                        catch (Exception e)
                        {
                            LoggerUtil.LogError(e.Message);
                        }
                        return serialNumberFound;
                    });

                    //serial number check could be "failing" on forms printers and lexmark print servers 
                    // which are usb print devices
                    if (string.IsNullOrEmpty(containerId))
                    {

                        // This looser pass accepts instance subkeys whose names merely contain the
                        // serial number, for entries where the exact-name lookup above finds
                        // nothing.
                        hwIds.Any((hwId) =>
                        {
                            bool serialNumberFound = false;
                            try { 
                                List<string> serialNumbers = RegistryUtil.GetRegistrySubKeys(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\"
                                                                                        + hwId);
                                // The loop does not break on a hit. If several instance names
                                // contain the serial, containerId ends up holding the last one
                                // read.
                                foreach (string number in serialNumbers)
                                { 
                                    // check if the instance name contains the serial number
                                if (number.Contains( serialNumber))
                                {
                                    string registryPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\" + hwId + "\\" + number;
                                    containerId = RegistryUtil.GetRegistryValue(registryPath,
                                        "ContainerID");
                                    LoggerUtil.LogInfo("Retrieved container Id from usb instance, containerId=" + containerId);
                                    serialNumberFound = true;
                                    response.Result = RetrievePrintQueueNameResult.DetectedbutQueueMappingFailed;
                                    }

                                }
                            }catch (Exception e)
                            {
                                LoggerUtil.LogError(e.Message);
                            }
                            return serialNumberFound;
                        });
                    }
                   
                }

                if (!string.IsNullOrEmpty(containerId))
                {
                    List<string> printQueueList = PrintQueueHelper.GetInstalledPrintQueues();

                    response.PrintQueueName = printQueueList.FirstOrDefault((queue) =>
                    {
                        bool isMatchingQueue = false;
                        try
                        {
                            string printerRegistryKeyPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + queue +
                                                            @"\PnPData";
                            // Only queues whose HardwareID mentions USB, compared
                            // case-insensitively, are considered. Network queues are never matched
                            // in this pass.
                            if (RegistryUtil.CheckRegistryKeyPathExists(printerRegistryKeyPath)
                                &&
                                RegistryUtil.GetRegistryValue(printerRegistryKeyPath,
                                        "HardwareID").ToUpper()
                                    .Contains("USB"))
                            {
                                // As in the network path, the instance ID leads to the device node
                                // whose ContainerID is compared.
                                string deviceInstanceId = RegistryUtil.GetRegistryValue(printerRegistryKeyPath,
                                    "DeviceInstanceId");
                                string registryPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + deviceInstanceId;
                                // The registry ContainerID is lowercased and must contain the
                                // containerId read from the USB instance key.
                                if (RegistryUtil.CheckRegistryKeyPathExists(registryPath)
                                    &&
                                    RegistryUtil.GetRegistryValue(registryPath,
                                            "ContainerID").ToLower()
                                        .Contains(containerId))
                                {
                                    isMatchingQueue = true;
                                    LoggerUtil.LogInfo("Serial number matched with a usb device.");
                                    response.Result = RetrievePrintQueueNameResult.Success;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            isMatchingQueue = false;
                            LoggerUtil.LogError(e.Message);
                        }
                        return isMatchingQueue;
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure clears the queue name, so the caller sees no mapping; Result keeps
                // what the lookups above last set.
                response.PrintQueueName = null;
                LoggerUtil.LogError(ex.Message);
            }

        LoggerUtil.LogExit(' ');

    }
}
}
