using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvevo.WsdDiscovery.Facades;
using Ixvevo.WsdDiscovery.Interfaces;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Finds a network printer by its serial number with a WS-Discovery probe, and gives its endpoint
    /// id, address and name under the keys "UUId", "ipAddress" and "printerName".
    /// </summary>
    internal class InstallDeviceUtil
    {
        private readonly string searchType;

        /// <summary>
        /// An empty search type probes for the library's default type (wsdp:Device).
        /// </summary>
        internal InstallDeviceUtil(string searchType)
        {
            this.searchType = searchType;
        }

        /// <summary>
        /// Null when no printer with that serial number answers within the short time-out.
        /// </summary>
        internal Dictionary<string, string> GetPrinterInfofromSerialNumber(string serialNumber)
        {
            LoggerUtil.LogEntry($"serialNumber={serialNumber}");
            Dictionary<string, string> printerInfo = null;
            WsdApiHelper apiHelper = new WsdApiHelper();
            WsdDiscoveryServer server = new WsdDiscoveryServer(apiHelper);
            if (!string.IsNullOrEmpty(searchType))
            {
                server.WsdSearchType = searchType;
            }
            TaskCompletionSource<IWsdDiscoveredDevice> found = new TaskCompletionSource<IWsdDiscoveredDevice>();
            server.Received += (sender, args) =>
            {
                if (string.Equals(args.Device.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    found.TrySetResult(args.Device);
                }
            };
            try
            {
                server.Start(TimeSpan.FromMilliseconds(apiHelper.ShortTimeout)).Wait();
                if (found.Task.Wait(apiHelper.ShortTimeout))
                {
                    IWsdDiscoveredDevice device = found.Task.Result;
                    printerInfo = new Dictionary<string, string>
                    {
                        { "UUId", device.Id },
                        { "ipAddress", string.IsNullOrEmpty(device.Ipv4Address) ? device.Address : device.Ipv4Address },
                        { "printerName", device.Name }
                    };
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            finally
            {
                server.Stop();
            }
            LoggerUtil.LogExit($"found={printerInfo != null}");
            return printerInfo;
        }
    }
}
