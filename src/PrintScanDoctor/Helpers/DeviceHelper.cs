/*
 * Discovers printers over USB, WSD and Wi-Fi Direct, and sends LEDM-style HTTP PUT requests that
 * reset or restart a printer or turn on automatic firmware updates. The two discovery entry points
 * take one shared lock and pass a list through per-transport helpers that append to it. The list
 * is created only when the first device is found, so callers get null rather than an empty list
 * when nothing turns up. The action methods run a chain of pre-checks, send a PUT, and map the
 * HTTP status through one shared parser into their own result enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.PrintScanDoctor.Enums;
using System.Threading.Tasks;
using Windows.Devices.Usb;
using System.IO;
using Windows.Storage.Streams;
using Windows.Web.Http;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class DeviceHelper
    {
        /// <summary>
        /// Serializes calls made through DiscoverWiFiDirectPrinters and DiscoverAllOnlinePrinters
        /// so the two never run at once; the per-transport helpers take no lock of their own and
        /// are unguarded when called directly.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Discover Wifi devices(APIPA discovery)
        /// </summary>
        internal static List<string> DiscoverWiFiDirectPrinters()
        {
            LoggerUtil.LogEntry();
            // Stays null unless the helper finds at least one non-blank address.
            List<string> hpDeviceList = null;

            lock (lockObj)
            {
                // Discover Wi-Fi Direct Printer          
                hpDeviceList = DiscoverWiFiDirectPrinter(hpDeviceList);
            }

            // The null-conditional Count logs an empty value instead of throwing when no printer
            // was found.
            LoggerUtil.LogInfo($"Detected Printers count={hpDeviceList?.Count}");
            LoggerUtil.LogExit();

            // Returns null, not an empty list, when discovery finds nothing.
            return hpDeviceList;
        }

        /// <summary>
        /// Discover wifi devices(APIPA discovery)
        /// </summary>
        internal static List<string> DiscoverWiFiDirectPrinter(List<string> hpDeviceList)
        {
            LoggerUtil.LogEntry();
            var wifiProvider = new WsdDeviceProvider(null);
            var ipv4Ipv6List = wifiProvider.GetDiscoverWiFiDirectDevicesList();
            // A null list from the provider is treated as empty, so the caller's list comes back
            // unchanged.
            foreach (string str in ipv4Ipv6List ?? Enumerable.Empty<string>())
            {
                // Blank entries are skipped before the list is created, so a result made only of
                // blank strings still returns null.
                if (string.IsNullOrWhiteSpace(str))
                    continue;

                // Creates the list lazily on the first usable address; when the caller passes an
                // existing list, addresses are appended to it instead.
                hpDeviceList = hpDeviceList ?? new List<string>();
                hpDeviceList.Add(str);
            }
            LoggerUtil.LogExit();

            return hpDeviceList;

        }


        /// <summary>
        /// Discover USB+WSD devices
        /// </summary>
        internal static List<HPDevice> DiscoverAllOnlinePrinters()
        {
            LoggerUtil.LogEntry();
            List<HPDevice> hpDeviceList = null;

            // Both transports run under the same lock, so one discovery pass sees a consistent
            // sequence of USB then network results.
            lock (lockObj)
            {
                // USB runs first and WSD appends to the same list, so USB entries always come
                // before network entries; the result is null only if both find nothing.
                hpDeviceList = DiscoverUSBPrinters(hpDeviceList);

                // Discover WSD Printers
                hpDeviceList = DiscoverWSDPrinters(hpDeviceList);
            }

            LoggerUtil.LogInfo($"Detected Printers count={hpDeviceList?.Count}");
            LoggerUtil.LogExit();

            return hpDeviceList;
        }

        /// <summary>
        /// Converts each discovered WSD device into an HPDevice marked as a network connection and
        /// appends it to the given list, creating the list on first use.
        /// </summary>
        internal static List<HPDevice> DiscoverWSDPrinters(List<HPDevice> hpDeviceList)
        {
            LoggerUtil.LogEntry();
            var wsdProvider = new WsdDeviceProvider(null);
            var discoveredWsdDevices = wsdProvider.GetDiscoveredPrintersList();

            foreach (Device wsdDevice in discoveredWsdDevices ?? Enumerable.Empty<Device>())
            {

                // Devices with no IP address are dropped; the separate IPv4 and IPv6 fields are
                // copied as they are, without being checked.
                if (String.IsNullOrWhiteSpace(wsdDevice.IpAddress))
                    continue;

                hpDeviceList = hpDeviceList ?? new List<HPDevice>();
                // HostName falls back to MdnsHostName when HostName is null or empty, and
                // ContainerId is stored as UUId.
                hpDeviceList.Add(new HPDevice
                {
                    ModelName = wsdDevice.ModelName,
                    SerialNumber = wsdDevice.SerialNumber,
                    ProductNumber = wsdDevice.ProductNumber,
                    IpAddress = wsdDevice.IpAddress,
                    Ipv4Address = wsdDevice.Ipv4Address,
                    Ipv6Address = wsdDevice.Ipv6Address,
                    HostName = string.IsNullOrEmpty(wsdDevice.HostName) ? wsdDevice.MdnsHostName : wsdDevice.HostName,
                    UUId = wsdDevice.ContainerId,
                    VendorId = wsdDevice.VendorId,
                    ProductId = wsdDevice.ProductId,
                    Connection = DeviceConnection.Network
                });
            }
            LoggerUtil.LogExit();
            return hpDeviceList;
        }

        /// <summary>
        /// Asks a USB printer for its product configuration by writing a request path over the bulk
        /// endpoint, then reads the reply and cuts out the SerialNumber and ProductNumber elements.
        /// It returns null when the device cannot be opened or the read or slicing throws.
        /// </summary>
        public static async Task<Tuple<string, string>> GetSerialNumberAndProductNumberFromUSBDevice(Device usbDevice)
        {
            LoggerUtil.LogEntry();

            Tuple<string, string> devInfo = null;

            // The device's ContainerId is the identifier passed to UsbDevice.FromIdAsync.
            UsbDevice currenctUsbDevice = await UsbDevice.FromIdAsync(usbDevice.ContainerId);
            if (currenctUsbDevice != null)
            {
                try
                {
                    // A failed write is only logged; the read is still attempted.
                    await HttpUtil.UsbBulkWriteAsync(currenctUsbDevice, "/DevMgmt/ProductConfigDyn.xml");
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }

                // A fixed two-second wait before reading, so each USB printer adds at least two
                // seconds to discovery.
                await Task.Delay(2000);

                try
                {
                    var stringData = await HttpUtil.UsbBulkReadAsync(currenctUsbDevice);
                    var serialNumber = CommonUtil.StringSlice(stringData, "<dd:SerialNumber>", "</dd:SerialNumber>");
                    var productNumber = CommonUtil.StringSlice(stringData, "<dd:ProductNumber>", "</dd:ProductNumber>");
                    // devInfo is set only after both slices succeed, so a throw in the read or in
                    // either slice leaves the method returning null.
                    devInfo = Tuple.Create(serialNumber, productNumber);
                    LoggerUtil.LogInfo("serialNumber  " + serialNumber);
                    LoggerUtil.LogInfo("productNumber  " + productNumber);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }

                // The device is disposed after both attempts, whether they succeeded or not.
                currenctUsbDevice.Dispose();
            }

            LoggerUtil.LogExit();

            return devInfo;
        }

        /// <summary>
        /// Discover the USB Printers
        /// </summary>
        internal static List<HPDevice> DiscoverUSBPrinters(List<HPDevice> hpDeviceList)
        {
            LoggerUtil.LogEntry();

            string usbPrintersLog = "Detected USB Printers:\r\n";
            int devIndex = 0;
            // Starts as a pair of empty strings so the log lines below always have values.
            Tuple<string, string> devInfo = Tuple.Create(string.Empty, string.Empty);
            var usbprovider = new UsbDeviceProvider();
            List<Device> discoveredUsbDevices = usbprovider.GetDiscoveredPrintersList();
            if (discoveredUsbDevices != null)
            {
                // Devices are queried one at a time: Task.Run(...).Wait() blocks the calling
                // thread until each device's query finishes. A null result is replaced by empty
                // strings, so devInfo always holds the current device's values and never carries
                // over values from the previous device.
                foreach (Device usbDevice in discoveredUsbDevices)
                {
                    // Get the serial number and the product number
                    Task.Run(async () => { devInfo = await GetSerialNumberAndProductNumberFromUSBDevice(usbDevice) ?? Tuple.Create(string.Empty, string.Empty); }).Wait();

                    // Unlike the WSD helper, every USB device is added without filtering;
                    // IpAddress, HostName and UUId are set to empty strings.
                    hpDeviceList = hpDeviceList ?? new List<HPDevice>();
                    hpDeviceList.Add(new HPDevice
                    {
                        ModelName = usbDevice.ModelName,
                        SerialNumber = devInfo.Item1,
                        ProductNumber = devInfo.Item2,
                        IpAddress = "", HostName = "", UUId = "",
                        VendorId = usbDevice.VendorId,
                        ProductId = usbDevice.ProductId,
                        Connection = DeviceConnection.Usb
                    });
                    
                    // The pre-increment numbers devices from 1. Vendor and product IDs are logged
                    // in hex; for example, a VendorId of 1008 appears as 3F0.
                    usbPrintersLog += $"\r\n\t=====> USB Device # {++devIndex}\r\n";
                    usbPrintersLog += "\t=====> ModelName = " + usbDevice.ModelName + "\r\n";
                    usbPrintersLog += "\t=====> SerialNumber = " + devInfo.Item1 + "\r\n";
                    usbPrintersLog += "\t=====> ProductNumber = " + devInfo.Item2 + "\r\n";
                    usbPrintersLog += "\t=====> VID = " + usbDevice.VendorId.ToString("X") + "\r\n";
                    usbPrintersLog += "\t=====> PID = " + usbDevice.ProductId.ToString("X") + "\r\n";
                    usbPrintersLog += "\t=====> DeviceInstanceID = " + usbDevice.ContainerId + "\r\n";
                }
            }

            // Log Detected Printers
            LoggerUtil.LogMultiLineInfo(usbPrintersLog);
            LoggerUtil.LogExit();

            return hpDeviceList;
        }

        /// <summary>
        /// Resets a printer. After the pre-checks pass, it picks an endpoint and an XML body for
        /// the reset type, sends a PUT, and converts the parsed status into a PrinterResetResult.
        /// This relies on the shared result values lining up numerically with PrinterResetResult.
        /// </summary>
        internal static PrinterResetResult ResetPrinter(DeviceConnection connectionType, string deviceIpOrPid, ResetType resetType, string userName, string pwd)
        {
            LoggerUtil.LogEntry();

            PrinterResetResult result = PrinterResetResult.Failed;

            // Pre checks
            if (!PerformResetPrinterPreChecks(deviceIpOrPid, connectionType, resetType.ToString(), userName, pwd, ref result))
            {
                // result already holds the failure reason that the pre-check wrote through ref.
                return result;
            }

            Uri uri = null;
            string xml = string.Empty;
            // FactoryDefaults and Network go to the same endpoint and differ only in the element
            // text, all or network. Memory uses ResetOnNextBoot with semi. Any other value leaves
            // uri null and xml empty when they are passed on.
            switch (resetType)
            {
                case ResetType.FactoryDefaults:
                    uri = new Uri("https://" + deviceIpOrPid + "/ProductActions/FactoryDefaults");
                    xml = "<prdact:FactoryDefaultToReset xmlns:prdact=\"http://www.hp.com/schemas/imaging/con/ledm/prdact/2011/03/30\" xmlns:copy=\"http://www.hp.com/schemas/imaging/con/copy/2008/07/07\" xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\" xmlns:dd3=\"http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06\" xmlns:fw=\"http://www.hp.com/schemas/imaging/con/firewall/2011/01/05\">all</prdact:FactoryDefaultToReset>";
                    break;
                case ResetType.Network:
                    uri = new Uri("https://" + deviceIpOrPid + "/ProductActions/FactoryDefaults");
                    xml = "<prdact:FactoryDefaultToReset xmlns:prdact=\"http://www.hp.com/schemas/imaging/con/ledm/prdact/2011/03/30\" xmlns:copy=\"http://www.hp.com/schemas/imaging/con/copy/2008/07/07\" xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\" xmlns:dd3=\"http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06\" xmlns:fw=\"http://www.hp.com/schemas/imaging/con/firewall/2011/01/05\">network</prdact:FactoryDefaultToReset>";
                    break;
                case ResetType.Memory:
                    uri = new Uri("https://" + deviceIpOrPid + "/ProductActions/ResetOnNextBoot");
                    xml = "<prdact:ResetOnNextBoot xsi:schemaLocation =\"http://www.hp.com/schemas/imaging/con/ledm/prdact/2011/03/30 ProductActions.xsd\" xmlns:prdact=\"http://www.hp.com/schemas/imaging/con/ledm/prdact/2011/03/30\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">semi</prdact:ResetOnNextBoot>";
                    break;
            }
            // Only 200 and 202 count as success, and 401 and 403 as unauthorized; every other
            // status becomes the internal-error value before the cast.
            result = (PrinterResetResult)(ParsePrinterResetHttpStatusCode(LedmHelper.SendHttpPutRequest(connectionType, deviceIpOrPid, uri, xml, userName, pwd)));
            if (result == PrinterResetResult.Success && ResetType.Memory == resetType)
            {
                // A successful Memory reset is followed by a power-cycle restart, and the
                // restart's result replaces the reset's. So a failed restart reports failure even
                // though the reset request was accepted.
                result = RestartPrinter(connectionType, deviceIpOrPid, RestartType.PowerCycle, userName, pwd);
            }
            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// Power-cycles a printer by sending an empty-body PUT to the matching ProductActions
        /// endpoint. Pre-check failures return early with their own reason, and exceptions during
        /// the request are logged and leave the result as Failed.
        /// </summary>
        internal static PrinterResetResult RestartPrinter(DeviceConnection connectionType, string deviceIpOrPid, RestartType restartType, string userName, string pwd)
        {
            LoggerUtil.LogEntry($"connectionType={connectionType}, deviceIpOrPid={deviceIpOrPid}, restartType={restartType}");
            PrinterResetResult result = PrinterResetResult.Failed;
            Uri uri = null;

            // Pre checks
            if (!PerformResetPrinterPreChecks(deviceIpOrPid, connectionType, restartType.ToString(), userName, pwd, ref result))
            {
                return result;
            }

            try
            {
                // Any restart type other than these two leaves uri null for the request below.
                switch (restartType)
                {
                    case RestartType.PowerCycle:
                        uri = new Uri("https://" + deviceIpOrPid + "/ProductActions/PowerCycle");
                        break;
                    case RestartType.DirtyPowerCycle:
                        uri = new Uri("https://" + deviceIpOrPid + "/ProductActions/DirtyPowerCycle");
                        break;
                }

                result = (PrinterResetResult)(ParsePrinterResetHttpStatusCode(LedmHelper.SendHttpPutRequest(connectionType, deviceIpOrPid, uri, "", userName, pwd)));
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// Turns on automatic firmware checking and updating. It first runs the pre-checks, then
        /// skips the PUT when the printer already reports the feature enabled; any exception is
        /// logged and the result stays Failed.
        /// </summary>
        internal static AutoFirmwareUpdateResult EnableAutoFirmwareUpdate(DeviceConnection connectionType, string deviceIpOrPid, string userName, string pwd)
        {
            LoggerUtil.LogEntry($"connectionType={connectionType}, deviceIpOrPid={deviceIpOrPid}");

            AutoFirmwareUpdateResult result = AutoFirmwareUpdateResult.Failed;
            try
            {
                // Pre checks
                if (!PerformAutoFirmwareUpdatePreChecks(deviceIpOrPid, connectionType, userName, pwd, ref result))
                {
                    return result;
                }

                // if firmware update already enabled do not set again
                if (!LedmHelper.CheckFirmwareUpdateEnabled(connectionType, deviceIpOrPid))
                {
                    var uri = new Uri("https://" + deviceIpOrPid + "/FirmwareUpdate/WebFWUpdate/Config");
                    // The parsed status is cast into AutoFirmwareUpdateResult, which depends on
                    // that enum sharing numeric values with the parser's result.
                    result = (AutoFirmwareUpdateResult)ParsePrinterResetHttpStatusCode(LedmHelper.SendHttpPutRequest(connectionType, deviceIpOrPid, uri, @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                                <!--  THIS DATA SUBJECT TO DISCLAIMER(S)INCLUDED WITH THE PRODUCT OF ORIGIN. -->
                                                <fwudyn:FirmwareUpdateDyn xsi:schemaLocation=""http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12 ../../schemas/FirmwareUpdateDyn.xsd"" 
                                                    xmlns:dd=""http://www.hp.com/schemas/imaging/con/dictionaries/1.0/"" xmlns:fwudyn=""http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12"" 
                                                    xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
	                                                <fwudyn:FirmwareUpdate>
		                                                <fwudyn:Config>
			                                                <fwudyn:AutomaticCheck>enabled</fwudyn:AutomaticCheck>
			                                                <fwudyn:AutomaticUpdate>enabled</fwudyn:AutomaticUpdate>
		                                                </fwudyn:Config>
	                                                </fwudyn:FirmwareUpdate>
                                                </fwudyn:FirmwareUpdateDyn>", userName, pwd)); ;
                }
                else
                {
                    // Reported separately from Success, so callers can see that no request was
                    // sent.
                    result = AutoFirmwareUpdateResult.FirmwareUpdateAlreadyEnabled;
                }

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// Maps a PUT status to an action result: 200 or 202 give Success, 401 or 403 give
        /// Unauthorized, and anything else, for example 404 or 500, stays FailedInternalError.
        /// Callers cast this value into other enums.
        /// </summary>
        private static DeviceLedmActionsResult ParsePrinterResetHttpStatusCode(HttpStatusCode httpStatusCode)
        {
            LoggerUtil.LogEntry();

            DeviceLedmActionsResult result = DeviceLedmActionsResult.FailedInternalError;

            try
            {
                // Both OK and Accepted are treated as success, because an action may be
                // acknowledged without having finished.
                if (httpStatusCode == HttpStatusCode.Accepted || httpStatusCode == HttpStatusCode.Ok)// HttpStatusCode.Accepted = 202
                {
                    result = DeviceLedmActionsResult.Success;
                }
                else if (httpStatusCode == HttpStatusCode.Unauthorized || httpStatusCode == HttpStatusCode.Forbidden)
                {
                    result = DeviceLedmActionsResult.Unauthorized;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// Runs ordered checks and stops at the first failure, writing its reason into resetResult
        /// through ref. The order is a blank address, then an invalid IP (network connections
        /// only), then the LEDM pre-checks, then support for the named product action. It returns
        /// true only when all of them pass.
        /// </summary>
        private static bool PerformResetPrinterPreChecks(string ipOrPid, DeviceConnection connectionType, string resetType, string userName, string pwd, ref PrinterResetResult resetResult)
        {
            LoggerUtil.LogEntry();
            bool success = false;
            DeviceLedmActionsResult preCheckDeviceLedmActionsResult = DeviceLedmActionsResult.Failed;

            //Validate IP Address/PID
            if (string.IsNullOrWhiteSpace(ipOrPid))
            {
                resetResult = PrinterResetResult.InvalidInputParam;
            }
            else if ((DeviceConnection.Network == connectionType) &&
                !CommonUtil.ValidateIPAddress(ipOrPid))
            {
                resetResult = PrinterResetResult.InvalidIpAddress;
            }
            else if (!LedmHelper.PerformPreChecks(ipOrPid, connectionType, userName, pwd, ref preCheckDeviceLedmActionsResult))
            {
                // The LEDM failure reason is cast straight into PrinterResetResult, so the two
                // enums must share numeric values.
                resetResult = (PrinterResetResult)preCheckDeviceLedmActionsResult;
            }
            else if (!LedmHelper.CheckProductActionsSupport(connectionType, ipOrPid, resetType))
            {
                resetResult = PrinterResetResult.ProductActionNotSupported;
            }
            else
            {
                success = true;
            }

            LoggerUtil.LogExit($"preCheckSuccess={success}");
            return success;
        }

        /// <summary>
        /// Same ordered checks as the reset pre-check, except that the last step asks whether the
        /// printer supports firmware updates rather than a named product action. It reports its
        /// failure through ref as an AutoFirmwareUpdateResult.
        /// </summary>
        private static bool PerformAutoFirmwareUpdatePreChecks(string ipOrPid, DeviceConnection connectionType, string userName, string pwd, ref AutoFirmwareUpdateResult firmwareUpdateResult)
        {
            LoggerUtil.LogEntry();
            bool success = false;
            DeviceLedmActionsResult preCheckDeviceLedmActionsResult = DeviceLedmActionsResult.Failed;

            //Validate IP Address/PID
            if (string.IsNullOrWhiteSpace(ipOrPid))
            {
                firmwareUpdateResult = AutoFirmwareUpdateResult.InvalidInputParam;
            }
            else if ((DeviceConnection.Network == connectionType) &&
                !CommonUtil.ValidateIPAddress(ipOrPid))
            {
                firmwareUpdateResult = AutoFirmwareUpdateResult.InvalidIpAddress;
            }
            else if (!LedmHelper.PerformPreChecks(ipOrPid, connectionType, userName, pwd, ref preCheckDeviceLedmActionsResult))
            {
                // Cast under the same assumption of matching numeric values as the reset
                // pre-check.
                firmwareUpdateResult = (AutoFirmwareUpdateResult)preCheckDeviceLedmActionsResult;
            }
            else if (!LedmHelper.CheckFirmwareUpdateSupported(connectionType, ipOrPid))
            {
                firmwareUpdateResult = AutoFirmwareUpdateResult.FirmwareUpdateNotSupported;
            }
            else
            {
                success = true;
            }

            LoggerUtil.LogExit($"preCheckSuccess={success}");
            return success;
        }
    }
}
