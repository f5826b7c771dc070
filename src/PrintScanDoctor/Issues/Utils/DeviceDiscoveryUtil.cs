/*
 * Finds the discovered physical printer that corresponds to a print queue, or returns null. The
 * USB path first requires a port name starting with "usb", then gets devices from
 * UsbDeviceProvider and tries three model-based tests in turn. The WSD path gets devices from a
 * WsdDeviceProvider built from the queue, then runs the Try* matchers one after another until one
 * returns a device. Within any single test, devices are checked in list order and the first one
 * that passes wins. The class has no fields, so calls share no state.
 */
using Ixvevo.PrintScanDoctor.Issues.Shared;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    class DeviceDiscoveryUtil
    {
        /// <summary>
        /// Returns the first device that passes one of three tests, tried from strictest to
        /// loosest: full model name, extracted model number, then DXP model number. Each test runs
        /// over the whole list before the next test starts.
        /// </summary>
        public Device DiscoverMatchingUsbDevice(DiagnosticsData diagnosticData)
        {

            LoggerUtil.LogEntry();

            Device matchingDevice = null;
            List<Device> devicesList = null;
            string portName = string.Empty;


            PrintQueue queueData = diagnosticData.PrintQueueData;
            // The port name is looked up from the queue name, and it decides whether the USB path
            // applies at all.
            portName = PortUtil.GetPortNameFromPnpDeviceInstanceId(queueData.QueueName);

            // The port name is lowercased before the prefix check, so "USB001" passes. A null or
            // empty port, or any other prefix, returns null without querying USB devices.
            if (string.IsNullOrEmpty(portName) || !portName.ToLower().StartsWith("usb"))
            {
                return matchingDevice;
            }

            UsbDeviceProvider usbDeviceProvider = new UsbDeviceProvider();

            devicesList = usbDeviceProvider.GetDiscoveredPrintersList();

            // A null list returns null at once, so none of the matching loops run.
            if (devicesList == null)
            {
                matchingDevice = null;
                return matchingDevice;
            }

            // Matching device's model name with print queue name
            foreach (Device discoveredDevice in devicesList)
            {
                // This loop only writes a log line and never returns. A device matched here must
                // still pass one of the later tests to be chosen.
                if (discoveredDevice.ModelName.Equals(queueData.QueueName) || discoveredDevice.ModelName.Contains(queueData.QueueName))
                {
                    LoggerUtil.LogInfo("Device model name matches with print queue. ModelName=" + discoveredDevice.ModelName + ", QueueName=" + queueData.QueueName);
                }
            }

            // match with model name
            foreach (Device discoveredDevice in devicesList)
            {
                // This is the first test that selects a device. Because it returns inside the
                // loop, an earlier device in the list wins over a later one that would also match.
                if (CommonUtil.IsModelMatchingWithPrintQueueData(queueData, discoveredDevice.ModelName))
                {
                    LoggerUtil.LogInfo("Device Model name matches with print queue. DxpModelName=" + queueData.DxpModelName + ", DriverName=" + queueData.DriverName + ", QueueName=" + queueData.QueueName);
                    return discoveredDevice;
                }
            }

            // match by model number
            foreach (Device discoveredDevice in devicesList)
            {
                // This test is reached only after no device's full model name matched. It compares
                // the number extracted from each device's model name against the queue data.
                string modelNumber = CommonUtil.ExtractModelNumber(discoveredDevice.ModelName, false, true);
                if (CommonUtil.IsModelMatchingWithPrintQueueData(queueData, modelNumber))
                {
                    LoggerUtil.LogInfo("Device Model number matches with print queue. modelNumber=" + modelNumber + ", QueueName=" + queueData.QueueName);
                    return discoveredDevice;
                }
            }


            foreach (Device discoveredDevice in devicesList)
            {
                // This is the last fallback. If it also fails, the method falls through and
                // returns null.
                if ((CommonUtil.IsModelNumberMatchingWithDxpModelName(queueData, discoveredDevice.ModelName)))
                {
                    LoggerUtil.LogInfo("Dxp Model number matches with print queue. ModelName=" + discoveredDevice.ModelName + ", QueueName=" + queueData.QueueName);
                    return discoveredDevice;
                }
            }

            LoggerUtil.LogExit(' ');

            return matchingDevice;
        }

        /// <summary>
        /// Handles queue names of the form "host [model]". For "hostA [Model X]", hostName is
        /// "hosta" and modelName is "model x". A device matches only when its lowercased FullName
        /// contains both parts.
        /// </summary>
        public Device TryMopriaQueueMatch(PrintQueue queueData, List<Device> deviceList)
        {

            LoggerUtil.LogEntry();

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            // Queue names without '[' skip the parsing and return null.
            if (queueData.QueueName.Contains("["))
            {

                try
                {
                    string hostName = queueData.QueueName.Split('[')[0].Trim().ToLower();
                    // Splitting on both brackets gives ["hostA ", "Model X", ""], so index 1 is
                    // the text between them. This text is not trimmed.
                    string modelName = queueData.QueueName.Split(new char[] { '[', ']' })[1].ToLower();

                    // An empty host part, as in a name starting with '[', skips matching. An empty
                    // substring would otherwise be contained in every device name.
                    if (!string.IsNullOrWhiteSpace(hostName))
                    {
                        foreach (Device device in deviceList)
                        {
                            string deviceFullName = device.FullName.ToLower();
                            if (deviceFullName.Contains(hostName) && deviceFullName.Contains(modelName))
                            {
                                LoggerUtil.LogInfo("Match Found: DeviceFullName=[" + device.FullName + "] mopriaQueueName=" + queueData.QueueName);
                                return device;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);
            return matchingDevice;

        }// end TryMopriaQueueMatch(..)


        /// <summary>
        /// Counts how many WSD printer ports list the queue's hardware ID. A device is chosen only
        /// when exactly one port matches; zero or several matches return null. The single matching
        /// port's container ID is then compared against each device's ContainerId.
        /// </summary>
        public Device TryHardwareIDMatch(PrintQueue queueData, List<Device> deviceList)
        {

            LoggerUtil.LogEntry();

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            List<string> collectionRegKeys = PrintUtil.GetWsdPrinterPortsList();

            string hardwareId = CommonUtil.GetHardwareId(queueData.QueueName).ToLower();

            string portRegKeyName = "";
            int numOfHardWareIDMatches = 0;

            // A null port list is treated as empty, which leaves the count at zero.
            foreach (string regKey in collectionRegKeys ?? Enumerable.Empty<string>())
            {
                try
                {
                    List<string> collectionhardwareIds = RegistryUtil.GetRegistryValueMultiString("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\PRINTENUM\\" + regKey, "HardwareID");

                    foreach (string strwsdHardwareId in collectionhardwareIds ?? Enumerable.Empty<string>())
                    {
                        // The comparison ignores case because both sides are lowercased.
                        if (strwsdHardwareId.ToLower().Equals(hardwareId))
                        {
                            numOfHardWareIDMatches = numOfHardWareIDMatches + 1;
                            portRegKeyName = regKey;
                            // Breaking out after the first hit means each port key adds at most
                            // one to the count, even if its HardwareID list repeats the ID.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }



            if (numOfHardWareIDMatches == 1)
            {
                string wsdContainerId = PortUtil.GetWsdPortContainerId(portRegKeyName).ToLower();

                foreach (Device discoveredDevice in deviceList)
                {
                    // This is a substring test, so the device's ContainerId only needs to contain
                    // the port's container ID, ignoring case.
                    if (discoveredDevice.ContainerId.ToLower().Contains(wsdContainerId))
                    {
                        LoggerUtil.LogInfo("WSD container+HW Id matches with discovered device. wsdContainerId=" + wsdContainerId + " Device ContainerId=" + discoveredDevice.ContainerId);
                        return discoveredDevice;
                    }
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);
            return matchingDevice;

        }// end TryHardwareIDMatch(..)



        /// <summary>
        /// Here the queue's PrinterOfflineFixPortName is the containing string and the device
        /// ContainerId is searched for inside it. This is the reverse direction from the container
        /// ID matchers. A blank or whitespace-only port name returns null.
        /// </summary>
        public Device TryPrintOfflineFixPortNameMatch(PrintQueue queueData, List<Device> deviceList)
        {

            LoggerUtil.LogEntry();

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            // Match 3) Use PrinterOfflineFixPortName
            if (!(string.IsNullOrWhiteSpace(queueData.PrinterOfflineFixPortName)))
            {
                foreach (Device discoveredDevice in deviceList)
                {
                    if (queueData.PrinterOfflineFixPortName.ToLower().Contains(discoveredDevice.ContainerId.ToLower()))
                    {
                        LoggerUtil.LogInfo("PrinterOfflineFixPortName container Id matched with discovered device");
                        LoggerUtil.LogInfo("[" + queueData.PrinterOfflineFixPortName + "]<=>[" + discoveredDevice.ContainerId + "]");
                        return discoveredDevice;
                    }
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;

        }// end TryPrintOfflineFixPortNameMatch(..)

        /// <summary>
        /// Requires the device FullName to equal the queue name exactly, ignoring case. Partial
        /// overlaps do not count.
        /// </summary>
        public Device TryFriendlyNameMatch(PrintQueue queueData, List<Device> deviceList)
        {

            LoggerUtil.LogEntry();

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            // match 2) discoveredDevice.FullName is equal to a queue name
            foreach (Device discoveredDevice in deviceList)
            {
                if (discoveredDevice.FullName.ToLower().Equals(queueData.QueueName.ToLower()))
                {
                    LoggerUtil.LogInfo("WSD model name matches with queue name. Friendly Name=" + discoveredDevice.FullName);
                    return discoveredDevice;
                }

            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;
        }


        /// <summary>
        /// Runs only when the port name recorded at queue creation contains "WSD" in any case. The
        /// container ID is taken from that port, and the first device whose ContainerId contains
        /// it, ignoring case, is returned.
        /// </summary>
        public Device TryContainerIDMatch(PrintQueue queueData, List<Device> deviceList)
        {

            LoggerUtil.LogEntry();

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            if (queueData.QueueCreationTimePortName.ToUpper().Contains("WSD"))
            {
                string wsdContainerId = PortUtil.GetWsdPortContainerId(queueData.QueueCreationTimePortName);

                foreach (Device discoveredDevice in deviceList)
                {
                    if (discoveredDevice.ContainerId.ToLower().Contains(wsdContainerId.ToLower()))
                    {
                        LoggerUtil.LogInfo("WSD container Id matches with discovered device. wsdContainerId=" + wsdContainerId + " Device ContainerId=" + discoveredDevice.ContainerId);
                        return discoveredDevice;
                    }
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;

        }// end TryContainerIDMatch(..)

        /// <summary>
        /// Tries the matchers in this order: container ID, friendly name, offline-fix port name,
        /// hardware ID, then Mopria-style name. Each later matcher runs only when all earlier ones
        /// returned null.
        /// </summary>
        public Device DiscoverMatchingWsdDevice(DiagnosticsData diagnosticData)
        {
            LoggerUtil.LogEntry();

            Device matchingDevice = null;
            List<Device> devicesList = null;

            PrintQueue queueData = diagnosticData.PrintQueueData;

            // The provider is given the queue data, so the list of discovered devices can depend
            // on the queue being diagnosed.
            WsdDeviceProvider wsdDeviceProvider = new WsdDeviceProvider(queueData);
            
            devicesList = wsdDeviceProvider.GetDiscoveredPrintersList();
            
            if (devicesList == null)
            {
                return matchingDevice;
            }

            matchingDevice = TryContainerIDMatch(queueData, devicesList);
            if (matchingDevice != null) return matchingDevice;

            matchingDevice = TryFriendlyNameMatch(queueData, devicesList);
            if (matchingDevice != null) return matchingDevice;

            matchingDevice = TryPrintOfflineFixPortNameMatch(queueData, devicesList);
            if (matchingDevice != null) return matchingDevice;

            matchingDevice = TryHardwareIDMatch(queueData, devicesList);
            if (matchingDevice != null) return matchingDevice;
            
            // The Mopria result is returned as it is, so null here means no strategy found a
            // device.
            matchingDevice = TryMopriaQueueMatch(queueData, devicesList);
           
            LoggerUtil.LogExit(' ');

            return matchingDevice;

        }// end DiscoverMatchingWsdDevice(..)


    }// end class
}
