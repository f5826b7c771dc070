using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.WsdDiscovery.Facades;
using Ixvevo.WsdDiscovery.Interfaces;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Installs the print queue of a network printer: the printer is found over WS-Discovery (at
    /// the request's address, else by its endpoint id), the elevated service installs it, and the
    /// service is then asked for a newer driver, whose outcome the request's UpdateDriverResponse
    /// event reports. The discovery timeout is in milliseconds; zero means the WSD long timeout.
    /// </summary>
    internal static class InstallDeviceHelper
    {
        internal static void InstallPrinterDevice(PsdrInstallRequest request, PsdrInstallPrinterResponse response)
        {
            LoggerUtil.LogEntry($"IP={request.IpAddress}, UUID={request.UUId}, Timeout={request.DiscoveryTimeout}");
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            try
            {
                IWsdDiscoveredDevice device = DiscoverPrinter(request);
                if (device == null)
                {
                    throw new Exception($"No printer found at '{request.IpAddress}' or with id '{request.UUId}'") { HResult = PsdrServiceErrors.InstallTimeoutError };
                }

                string ipAddress = string.IsNullOrEmpty(device.Ipv4Address) ? device.Address : device.Ipv4Address;
                Task<string> installTask = Task.Run(async () => await PsdrHelper.InstallPrinterAsync(ipAddress, device.Id, request.DiscoveryTimeout));
                installTask.Wait();
                response.UpdateResponse(PsdrInstallResult.Success, "Success", installTask.Result);

                PsdrGetNwCategoryResponse categoryResponse = new PsdrGetNwCategoryResponse();
                WifiHelper.GetWifiNetworkCategory(categoryResponse);
                response.UpdateResponse(categoryResponse.Category);

                UpdateDriver(request, response);
            }
            catch (Exception ex)
            {
                response.UpdateResponse(ex);
            }
            TelemetryUtil.UpdateTelemetryDataForInstallation(request, response);
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Null when no printer answers within the timeout.
        /// </summary>
        private static IWsdDiscoveredDevice DiscoverPrinter(PsdrInstallRequest request)
        {
            WsdApiHelper apiHelper = new WsdApiHelper();
            WsdDiscoveryServer server = new WsdDiscoveryServer(apiHelper);
            TimeSpan timeout = TimeSpan.FromMilliseconds(request.DiscoveryTimeout > 0 ? request.DiscoveryTimeout : (uint)apiHelper.LongTimeout);
            try
            {
                if (!string.IsNullOrWhiteSpace(request.IpAddress))
                {
                    IPAddress address = IPAddress.Parse(request.IpAddress);
                    return Task.Run(async () => await server.SearchByAddress(address, timeout)).Result;
                }
                if (!string.IsNullOrWhiteSpace(request.UUId))
                {
                    return Task.Run(async () => await server.SearchById(request.UUId, timeout)).Result;
                }
                return null;
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// A failed driver update leaves the install a success; the event reports it as Failed.
        /// </summary>
        private static void UpdateDriver(PsdrInstallRequest request, PsdrInstallPrinterResponse response)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            bool driverUpdated = false;
            try
            {
                Task<bool> updateTask = Task.Run(async () => await PsdrHelper.TriggerDriverUpdateAsync(response.PrintQueueName));
                updateTask.Wait();
                driverUpdated = updateTask.Result;
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            PsdrUpdateDriverResponse updateDriverResponse = new PsdrUpdateDriverResponse { NetworkCategory = response.NetworkCategory };
            updateDriverResponse.UpdateResponse(driverUpdated, stopWatch.ElapsedMilliseconds);
            request.SendUpdateDriverResponse(updateDriverResponse);
        }
    }
}
