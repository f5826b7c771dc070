/*
 * Finds USB devices that report one vendor ID through Windows device enumeration and keeps them as
 * Device records. GetDiscoveredPrintersList clears the shared list and runs a DeviceWatcher for
 * four seconds. Each Added event sends the device's name and ID to AddNewDevice, which parses the
 * VID and PID from the ID and appends the device only if IsDeviceDuplicateOrInvalid accepts it.
 * GetUsbDeviceFromId runs a separate query by product ID and opens the first match as a UsbDevice,
 * blocking until it is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Usb;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    public class UsbDeviceProvider
    {
        private const uint HPVendorID = 0x03F0;

        /// <summary>
        /// Stays null until the first AddNewDevice call, so GetDiscoveredPrintersList returns null
        /// if no device has ever been added.
        /// </summary>
        private List<Device> deviceList;

        /// <summary>
        /// Returns true on the first failing check, in this order: wrong vendor, an empty name or a
        /// name containing any listed word (case-insensitive), then a VID/PID pair already in the
        /// list.
        /// </summary>
        private bool IsDeviceDuplicateOrInvalid(List<Device> deviceList, uint vid, uint pid, string modelName)
        {
            bool isDeviceDuplicateOrInvalid = false;

            if (vid != UsbDeviceProvider.HPVendorID)
            {
                isDeviceDuplicateOrInvalid = true;
                return isDeviceDuplicateOrInvalid;
            }

            /* eg string: USB Composite Device and keyboards are not HP products*/
            if (string.IsNullOrEmpty(modelName) || modelName.ToLower().Contains("root") || modelName.ToLower().Contains("keyboard") || modelName.ToLower().Contains("mouse") || modelName.ToLower().Contains("usb composite device") || modelName.ToLower().Contains("usb input device") || modelName.ToLower().Contains("usb printing support") || modelName.ToLower().Contains("(") || modelName.ToLower().Contains("storage"))
            {
                isDeviceDuplicateOrInvalid = true;
                return isDeviceDuplicateOrInvalid;
            }

            /* remove duplicate devices as multiple events are triggering */
            foreach (Device device in deviceList ?? Enumerable.Empty<Device>())
            {
                if (device.ProductId == pid && device.VendorId == vid)
                {
                    isDeviceDuplicateOrInvalid = true;
                    break;
                }
            }

            return isDeviceDuplicateOrInvalid;
        }

        internal void AddNewDevice(string modelName, string deviceID)
        {
            if (deviceID == null || modelName == null)
            {
                return;
            }

            if (this.deviceList == null)
            {
                this.deviceList = new List<Device>();
            }

            // These stay zero if an ID marker is missing or parsing fails, and a zero VID then
            // fails the vendor check.
            uint vid = 0x0000;
            uint pid = 0x0000;
            string vidpid = null;
            try
            {
                int indexvid = deviceID.ToLower().IndexOf("vid_");
                if (indexvid != -1)
                {
                    // Reads the four hex digits after the marker. For example, "VID_03F0&PID_1234"
                    // gives 0x03F0, and a shorter tail throws.
                    vid = Convert.ToUInt32(deviceID.Substring(indexvid + 4, 4), 16);
                }

                int indexpid = deviceID.ToLower().IndexOf("pid_");
                if (indexpid != -1)
                {
                    pid = Convert.ToUInt32(deviceID.Substring(indexpid + 4, 4), 16);
                    // Takes 17 characters starting at "vid_" in their original case, which is
                    // exactly "VID_03F0&PID_1234". If "vid_" was not found, the index is -1 and
                    // this throws.
                    vidpid = deviceID.Substring(indexvid, 17);
                }


            }
            catch (Exception ex)
            {
                // The values parsed before the exception are kept and still go to the filter.
                LoggerUtil.LogException(ex, "");
            }

            if (!this.IsDeviceDuplicateOrInvalid(this.deviceList, vid, pid, modelName))
            {
                this.deviceList = this.deviceList ?? new List<Device>();
                // ContainerId is stored in lowercase.
                this.deviceList.Add(new Device()
                {
                    ContainerId = deviceID.ToLower(),
                    FullName = string.Empty,
                    ModelName = modelName,
                    IpAddress = string.Empty,
                    HostName = string.Empty,
                    VidPidString = vidpid,
                    VendorId = vid,
                    ProductId = pid,
                    ConnectionType = DeviceConnectionType.Usb
                });
            }
        }

        internal List<Device> GetDiscoveredPrintersList()
        {
            LoggerUtil.LogEntry();

            // The vendor ID is added to the string as a decimal number.
            string aqsFilter = "System.Devices.InterfaceEnabled:= System.StructuredQueryType.Boolean#True " + "AND System.DeviceInterface.WinUsb.UsbVendorId:=" + UsbDeviceProvider.HPVendorID;
            DeviceWatcher deviceWatcher = DeviceInformation.CreateWatcher(aqsFilter);
            deviceWatcher.Added += async (watcher, deviceInfo) =>
            {
                this.AddNewDevice(deviceInfo.Name, deviceInfo.Id);
            };

            // The list is cleared before Start, so the result holds only the devices reported
            // during this run.
            this.deviceList?.Clear();
            deviceWatcher.Start();
            // Blocks the calling thread for four seconds; devices reported after Stop are not
            // collected.
            Task.Delay(4000).Wait();
            deviceWatcher.Stop();

            LoggerUtil.LogExit();

            return this.deviceList;
        }

        internal static UsbDevice GetUsbDeviceFromId(string pid)
        {
            LoggerUtil.LogEntry("pid=" + pid);

            UsbDevice device = null;
            try
            {
                // Wait blocks until the query ends, and any failure arrives wrapped in an
                // AggregateException that the catch below logs.
                Task.Run(async () =>
                {
                    // The pid string is inserted as given, so the caller must pass it in a form
                    // the query accepts.
                    string aqsFilter = "System.Devices.InterfaceEnabled:= System.StructuredQueryType.Boolean#True " + "AND System.DeviceInterface.WinUsb.UsbVendorId:=" + UsbDeviceProvider.HPVendorID + " AND System.DeviceInterface.Winusb.UsbProductId:=" + pid;
                    DeviceInformationCollection list = await DeviceInformation.FindAllAsync(aqsFilter);

                    // Only the first match is opened; null is returned if nothing matches or the
                    // query fails.
                    if (list.Count > 0)
                    {
                        device = await UsbDevice.FromIdAsync(list[0].Id);
                    }

                }).Wait();

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "");
            }

            LoggerUtil.LogExit();

            return device;
        }
    }
}
