/*
 * Wraps the device queries and commands that diagnostics run against a printer reached either over
 * the network (by IP) or over USB (by a PID string), and reads the XML resources the device
 * returns. Each public helper builds an https URI to a device resource, fetches it through
 * HttpGetRequest (or sends a PUT through SendHttpPutRequest), then parses the XML with LINQ to XML
 * using fixed namespace prefixes. USB calls are async and are run on the thread pool and blocked
 * on, so every helper exposes a synchronous result. PerformPreChecks chains the reachability,
 * password and LEDM checks in a fixed order before any action is attempted. Failures are logged
 * and turned into a default false, empty or zero result rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Devices.Usb;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Windows.Web.Http;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    #pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
    #pragma warning disable CS0168 // Variable is declared but never used
    #pragma warning disable CS0219 // Variable is assigned but its value is never used

    /// <summary>
    /// Stateless helpers; the only shared data are the namespace constants below, so methods can be
    /// called in any order and from any thread.
    /// </summary>
    internal static class LedmHelper
    {
        /// <summary>
        /// Namespace written in the "{uri}" form so that concatenating a local name, such as
        /// FwDynNamespace + "Config", converts implicitly to a fully qualified XName that
        /// Descendants can match.
        /// </summary>
        private const string FwDynNamespace = "{http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12}";
        private const string ProductConfigDynNamespace = "{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}";
        private const string DictionariesNamespace = "{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}";
        private const string ResourceMapNamespace = "{http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27}";

        /// <summary>
        /// Check if device support LEDM  
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="deviceIpOrPid"></param>
        /// <returns></returns>
        internal static bool CheckDeviceSupportLedm(DeviceConnection connection, string deviceIpOrPid)
        {
            // Support stays false unless the device answers with exactly DeviceLedmSupport.LEDM;
            // UnKnown and any other value count as unsupported.
            LoggerUtil.LogEntry();
            var isLedmSupported = false;
            var ledmSupport = DeviceLedmSupport.UnKnown;
            try
            {
                if (connection == DeviceConnection.Network)
                {
                    ledmSupport = HttpUtil.IsLEDMSupport(deviceIpOrPid);
                }
                else
                {
                    // The lambda runs on the thread pool, so its continuations don't need the
                    // calling thread that Wait is blocking. Its assignment to the captured local
                    // is visible after Wait returns.
                    Task.Run(async () =>
                    {
                        // A PID that is not a valid unsigned number makes Convert throw inside the
                        // task; Wait rethrows it wrapped in an AggregateException, the catch logs
                        // it, and the method returns false.
                        ledmSupport = await HttpUtil.IsLEDMSupportedOverUsbDevice(Convert.ToUInt32(deviceIpOrPid));
                    }).Wait();
                }
                if (DeviceLedmSupport.LEDM == ledmSupport)
                {
                    isLedmSupported = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"isLedmSupported={isLedmSupported}");
            return isLedmSupported;
        }

        /// <summary>
        /// Http get request using LEDM
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ipOrPid"></param>
        /// <param name="requestUri"></param>
        /// <returns></returns>
        internal static string HttpGetRequest(DeviceConnection connectionType, string ipOrPid, Uri requestUri)
        {
            LoggerUtil.LogEntry();
            // Stays empty when the URI is null or the request fails, which is why callers test the
            // result with IsNullOrEmpty or IsNullOrWhiteSpace before parsing.
            var xmlData = string.Empty;
            try
            {
                if (null != requestUri)
                {
                    if (DeviceConnection.Network == connectionType)
                    {
                        // The network path sends the full absolute URI, including the host built
                        // from the IP.
                        xmlData = HttpUtil.ReadXmlData(requestUri.AbsoluteUri);
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            // The USB path hands the PID and the whole URI to an HttpUtil
                            // instance, which does the transfer over the USB connection.
                            xmlData = await new HttpUtil().UsbHttpGetAsync(ipOrPid, requestUri);
                        }).Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return xmlData;
        }

        /// <summary>
        /// Check if a product action is supported by the device or not.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ipOrPid"></param>
        /// <param name="productAction"></param>
        /// <returns></returns>
        internal static bool CheckProductActionsSupport(DeviceConnection connectionType, string ipOrPid, string productAction)
        {
            LoggerUtil.LogEntry();
            bool isActionSupported = false;
            try
            {
                // The same URI shape is used for both connection types, so over USB the PID string
                // takes the host position.
                Uri requestUri = new Uri(@"https://" + ipOrPid + "/ProductActions/ProductActionsManifest.xml");
                string xmlData = HttpGetRequest(connectionType, ipOrPid, requestUri);
                // An empty response reaches the parser, which returns false without parsing.
                isActionSupported = ParseProductActionsManifestXml(productAction, xmlData);
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit($"isActionSupported={isActionSupported}");
            return isActionSupported;
        }

        /// <summary>
        /// Check if Firmware Update is supported by the device or not.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ipOrPid"></param>
        /// <returns></returns>
        internal static bool CheckFirmwareUpdateSupported(DeviceConnection connectionType, string ipOrPid)
        {
            LoggerUtil.LogEntry();
            bool isFirmwareUpdateSupported = false;
            try
            {
                // Reads the same dynamic firmware resource as CheckFirmwareUpdateEnabled; this
                // method looks only at the lock state, while that one looks at the automatic
                // settings.
                var requestUri = new Uri("https://" + ipOrPid + @"/FirmwareUpdate/FirmwareUpdateDyn.xml");
                string xmlData = HttpGetRequest(connectionType, ipOrPid, requestUri);
                if (!String.IsNullOrEmpty(xmlData))
                {
                    // Malformed XML throws here and is caught below, leaving the result false.
                    XElement element = XElement.Parse(xmlData);
                    if (element != null)
                    {
                        isFirmwareUpdateSupported = ParseUpdateLockStateElement(element);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit($"isFirmwareUpdateSupported={isFirmwareUpdateSupported}");
            return isFirmwareUpdateSupported;
        }

        /// <summary>
        /// Check if Firmware Update is enabled on the device.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ipOrPid"></param>
        /// <returns></returns>
        internal static bool CheckFirmwareUpdateEnabled(DeviceConnection connectionType, string ipOrPid)
        {
            LoggerUtil.LogEntry();
            bool isFirmwareUpdateEnabled = false;
            try
            {
                Uri requestUri = new Uri("https://" + ipOrPid + @"/FirmwareUpdate/FirmwareUpdateDyn.xml");
                string xmlData = HttpGetRequest(connectionType, ipOrPid, requestUri);
                if (!String.IsNullOrEmpty(xmlData))
                {
                    XElement element = XElement.Parse(xmlData);
                    if (element != null)
                    {
                        // Keeps only FirmwareUpdate elements that have a Class descendant whose
                        // text is "webfwupdate", compared case-insensitively after lowering.
                        var webFwUpdateNodes = element.Descendants(FwDynNamespace + "FirmwareUpdate")
                                            .Where(parent => parent.Descendants(FwDynNamespace + "Class")
                                            .Any(child => child.Value.ToLower() == "webfwupdate"));
                        if (webFwUpdateNodes != null)
                        {
                            // Only the first AutomaticUpdate found under any matching Config is
                            // read. For example, "Enabled" sets the flag and "Disabled" leaves it
                            // unchanged.
                            var autoUpdate = webFwUpdateNodes.Descendants(FwDynNamespace + "Config")
                                                            .Descendants(FwDynNamespace + "AutomaticUpdate").FirstOrDefault();
                            if (null != autoUpdate && autoUpdate.Value.ToLower().Equals("enabled"))
                            {
                                isFirmwareUpdateEnabled = true;
                            }
                            // Checked independently of AutomaticUpdate, so either setting being
                            // "enabled" is enough. For example, AutomaticUpdate "disabled" with
                            // AutomaticCheck "Enabled" returns true.
                            var autoCheck = webFwUpdateNodes.Descendants(FwDynNamespace + "Config")
                                                                .Descendants(FwDynNamespace + "AutomaticCheck").FirstOrDefault();
                            if (null != autoCheck && autoCheck.Value.ToLower().Equals("enabled"))
                            {
                                isFirmwareUpdateEnabled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit($"isFirmwareUpdateEnabled={isFirmwareUpdateEnabled}");
            return isFirmwareUpdateEnabled;
        }

        /// <summary>
        /// Get device password status by sending LEDM xml.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="deviceIpOrPid"></param>
        /// <returns></returns>
        internal static string GetDevicePasswordStatus(DeviceConnection connectionType, string deviceIpOrPid)
        {
            LoggerUtil.LogEntry();
            string passwordStatus = string.Empty;
            try
            {
                // The password state is read from the product configuration resource, not from a
                // dedicated security resource.
                var requestUri = new Uri("https://" + deviceIpOrPid + @"/DevMgmt/ProductConfigDyn.xml");
                string xmlData = HttpGetRequest(connectionType, deviceIpOrPid, requestUri);
               
                    if (!String.IsNullOrWhiteSpace(xmlData))
                    {
                        var element = XElement.Parse(xmlData);
                        if (element != null)
                        {
                            // PasswordStatus lives in the dictionaries namespace even though its
                            // ProductInformation parent uses the product config namespace, so the
                            // two lookups need different prefixes.
                            var pwdStatusNodes = element.Descendants(ProductConfigDynNamespace + "ProductInformation")
                                                        .Descendants(DictionariesNamespace + "PasswordStatus");
                            if (pwdStatusNodes != null && pwdStatusNodes.Count() > 0)
                            {
                                // Returns the raw text of the first match; interpreting "set" and
                                // "notset" is left to IsDevicePasswordProtected.
                                passwordStatus = pwdStatusNodes.FirstOrDefault().Value;
                            }
                        }
                    }
                   
                
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit("passwordStatus=" + passwordStatus);
            return passwordStatus;
        }

        /// <summary>
        /// Send HTTP PUT request using LEDM for LEDM action commands.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="deviceIpOrPid"></param>
        /// <param name="reqUri"></param>
        /// <param name="payload"></param>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        internal static HttpStatusCode SendHttpPutRequest(DeviceConnection connectionType, string deviceIpOrPid, Uri reqUri, string payload, string userName, string pwd)
        {
            LoggerUtil.LogEntry();
            // Zero is not a real HTTP status and is what callers see when the URI is null or the
            // request throws.
            HttpStatusCode statusCode = 0;
            try
            {
                if (null != reqUri)
                {
                    if (DeviceConnection.Network == connectionType)
                    {
                        // The network PUT sends the full URI with the credentials and a text/xml
                        // body, and the returned integer is cast straight to HttpStatusCode.
                        statusCode = (HttpStatusCode)HttpUtil.HttpPut(reqUri, userName, pwd, "text/xml", payload);
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            // Only the path part of the URI is sent over USB, because the device
                            // is addressed through the USB connection itself rather than by host.
                            int status = await UsbHttpPutAsync(deviceIpOrPid, reqUri.AbsolutePath, payload, userName, pwd);
                            statusCode = (HttpStatusCode)status;
                        }).Wait();
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit($"statusCode={ statusCode}");
            return statusCode;
        }

        /// <summary>
        /// Check if Device is protected by password.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="deviceIpOrPid"></param>
        /// <returns></returns>
        internal static PsdrBoolResult IsDevicePasswordProtected(DeviceConnection connectionType, string deviceIpOrPid)
        {
            LoggerUtil.LogEntry($"connectionType={connectionType}, deviceIpOrPid={deviceIpOrPid}");
            // Unknown is kept when the status is empty or is any value other than "set" or
            // "notset", so callers must treat it as a third state.
            PsdrBoolResult isPasswordSet = PsdrBoolResult.Unknown;
            string passwordStatus = GetDevicePasswordStatus(connectionType, deviceIpOrPid);
            if (!string.IsNullOrWhiteSpace(passwordStatus))
            {
                // Comparison is case-insensitive. For example, "NotSet" maps to False and "SET"
                // maps to True.
                if (passwordStatus.ToLower().Equals("notset"))
                {
                    isPasswordSet = PsdrBoolResult.False;
                }
                else if (passwordStatus.ToLower().Equals("set"))
                {
                    isPasswordSet = PsdrBoolResult.True;
                }
            }
            LoggerUtil.LogExit($"isPasswordSet={isPasswordSet}");
            return isPasswordSet;
        }

        /// <summary>
        /// Check if device is reachable or not.
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ipOrPid"></param>
        /// <returns></returns>
        internal static bool CheckDeviceReachable(DeviceConnection connectionType, string ipOrPid)
        {
            LoggerUtil.LogEntry();
            bool isReachable = false;
            try
            {
                if (DeviceConnection.Network == connectionType)
                {
                    // For a network device, reachability is a ping of the IP with a count argument
                    // of 1.
                    isReachable = HttpUtil.Ping(ipOrPid, 1);
                }
                else
                {
                    // For USB, finding the device by its PID is taken as reachable; no request is
                    // sent to it.
                    UsbDevice usbDevice = UsbDeviceProvider.GetUsbDeviceFromId(ipOrPid);
                    if (null != usbDevice)
                    {
                        isReachable = true;
                        // Disposed at once so the handle isn't held open while later calls open
                        // the device again.
                        usbDevice.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit($"isReachable={isReachable}");
            return isReachable;
        }

        /// <summary>
        /// Perform pre-checks for LEDM actions.
        /// </summary>
        /// <param name="ipOrPid"></param>
        /// <param name="connectionType"></param>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <param name="ledmCheckResult"></param>
        /// <returns></returns>
        internal static bool PerformPreChecks(string ipOrPid, DeviceConnection connectionType, string userName, string pwd, ref DeviceLedmActionsResult ledmCheckResult)
        {
            // The checks run cheapest and most basic first, and the first failure sets
            // ledmCheckResult and skips the rest. This way an unreachable device isn't queried for
            // its password or its LEDM support.
            LoggerUtil.LogEntry();
            bool ledmPreCheckStatus = false;
            // Every later check depends on the elevated service, so its absence is reported before
            // any device contact.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                ledmCheckResult = DeviceLedmActionsResult.DesktopExtensionNotRunning;
            }
            else if (!CheckDeviceReachable(connectionType, ipOrPid))
            {
                ledmCheckResult = DeviceLedmActionsResult.DeviceNotReachable;
            }
            else if (IsDevicePasswordProtected(connectionType, ipOrPid) == PsdrBoolResult.True &&
                     string.IsNullOrWhiteSpace(userName) && string.IsNullOrWhiteSpace(pwd))
            {
                ledmCheckResult = DeviceLedmActionsResult.DeviceCredentialRequired;
            }
            else if (!CheckDeviceSupportLedm(connectionType, ipOrPid))
            {
                ledmCheckResult = DeviceLedmActionsResult.LedmNotSupported;
            }
            else
            {
                // ledmCheckResult is left as the caller passed it when all checks pass, so the
                // bool return value, not the ref value, signals success.
                ledmPreCheckStatus = true;
            }
            LoggerUtil.LogExit($"ledmPreCheckStatus={ledmPreCheckStatus}");
            return ledmPreCheckStatus;
        }

        // Parse the xml from dyn to check the firmware update lock state
        private static bool ParseUpdateLockStateElement(XElement xelement)
        {
            LoggerUtil.LogEntry();
            bool isFirmwareUpdateSupported = false;
            try
            {
                if (xelement != null)
                {
                    // Returns false when there is no FirmwareUpdate element or no element of the
                    // webfwupdate class; the supported case needs that class to be present.
                    var firmwareUpdateNodes = xelement.Descendants(FwDynNamespace + "FirmwareUpdate");
                    if (firmwareUpdateNodes != null && firmwareUpdateNodes.Count() > 0)
                    {
                        var webFwUpdateNodes = firmwareUpdateNodes.Where(parent => parent.Descendants(FwDynNamespace + "Class")
                                                               .Any(child => child.Value.ToLower() == "webfwupdate"));
                        if (webFwUpdateNodes != null && webFwUpdateNodes.Count() > 0)
                        {
                            LoggerUtil.LogInfo("WebFWUpdate node is present in LEDM xml.");
                            var updateLockState = webFwUpdateNodes.Descendants(FwDynNamespace + "Config")
                                                        .Descendants(FwDynNamespace + "UpdateLockState");
                            // When the lock state element is present, only its first value is
                            // read, and only "off" in any letter case counts as supported. For
                            // example, "On" or "Locked" gives false.
                            if (updateLockState != null && updateLockState.Count() > 0)
                            {
                                var value = updateLockState.FirstOrDefault().Value;
                                LoggerUtil.LogInfo("UpdateLockState element is present in LEDM xml.");
                                if (value.ToLower().Equals("off"))
                                {
                                    isFirmwareUpdateSupported = true;
                                }
                            }
                            else
                            {
                                // A missing lock state is read as unlocked, so the update counts
                                // as supported.
                                isFirmwareUpdateSupported = true;
                                LoggerUtil.LogInfo("UpdateLockState element does not exist in LEDM xml. Hence considering as firmware "
                                    + "update supported.");
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit($"isFirmwareUpdateSupported={isFirmwareUpdateSupported}");
            return isFirmwareUpdateSupported;
        }

        /// <summary>
        /// Sends the PUT over a freshly opened USB device, waits, then reads the raw reply and
        /// takes the status code from its status line.
        /// </summary>
        private static async Task<int> UsbHttpPutAsync(string pid, string url, string payload, string userName, string pwd)
        {
            LoggerUtil.LogEntry();
            int statusCode = 0;
            UsbDevice usb = null;
            try
            {
                usb = UsbDeviceProvider.GetUsbDeviceFromId(pid);
                if (null != usb)
                {
                    LoggerUtil.LogInfo("Detected USB device from PID=" + pid);
                    // The write and the read are separate bulk transfers on the same device
                    // object, so the device must stay open between them; it is disposed only in
                    // the finally block.
                    await HttpUtil.UsbHttpPutAsync(usb, url, payload, userName, pwd);
                    // A fixed two-second pause comes before the read, giving the device time to
                    // produce its reply; the delay is not tied to any signal from the device.
                    await Task.Delay(2000);
                    string response = await HttpUtil.UsbBulkReadAsync(usb);
                    if (!string.IsNullOrEmpty(response))
                    {
                        // Takes the second space-separated token of the reply's first line. For
                        // example, "HTTP/1.1 204 No Content" splits into "HTTP/1.1", "204" and the
                        // rest, which gives 204. A reply with no space or a non-numeric token
                        // throws, is caught and logged, and 0 is returned.
                        statusCode = int.Parse(response.Split(' ')[1]);
                        LoggerUtil.LogInfo("USB HTTP PUT response statusCode=" + statusCode);

                    }
                }
                else
                {
                    LoggerUtil.LogInfo("Failed to detect USB device from pid=" + pid);
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            finally
            {
                // Runs on every path, including failures, so the USB handle is released even when
                // the write, read or parse throws.
                usb?.Dispose();
            }
            LoggerUtil.LogExit($"statusCode={statusCode}");
            return statusCode;
        }

        /// <summary>
        /// Maps the reset kinds to their resource names, then looks for a ResourceURI whose text is
        /// "/" plus that name.
        /// </summary>
        private static bool ParseProductActionsManifestXml(string productAction, string xmlData)
        {
            LoggerUtil.LogEntry();
            bool isActionSupported = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(xmlData))
                {
                    var element = XElement.Parse(xmlData);
                    if (element != null)
                    {
                        // Only ResourceURI elements nested under ResourceLink under ResourceNode
                        // are searched; URIs elsewhere in the manifest are ignored.
                        var resourceItems = element.Descendants(ResourceMapNamespace + "ResourceNode")
                                                    .Descendants(ResourceMapNamespace + "ResourceLink")
                                                    .Descendants(DictionariesNamespace + "ResourceURI");
                        if (resourceItems != null && resourceItems.Count() > 0)
                        {
                            // The action is compared with the enum member names. For example,
                            // "Network" becomes "FactoryDefaults" and the code then looks for
                            // "/FactoryDefaults"; any other value, such as "ColdReset", is
                            // searched as given, as "/ColdReset".
                            if (productAction.Equals(ResetType.Memory.ToString()))
                            {
                                productAction = "ResetOnNextBoot";
                            }
                            else if (productAction.Equals(ResetType.Network.ToString()))
                            {
                                productAction = "FactoryDefaults";
                            }
                            // The match is an exact, case-sensitive string comparison, so
                            // "/factorydefaults" would not match "/FactoryDefaults".
                            isActionSupported = resourceItems.Any(x => x.Value.Equals("/" + productAction));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
                // Resets the result explicitly so that a failure after a partial evaluation still
                // reports false.
                isActionSupported = false;
            }
            LoggerUtil.LogExit($"result={isActionSupported}");
            return isActionSupported;
        }

        /// <summary>
        /// Reads a resource over USB in three steps: write the request URI as a bulk transfer, wait
        /// two seconds, then return whatever the bulk read gives.
        /// </summary>
        private static async Task<string> ReadLedmXmlFromUsbDevice(string pid, string uri)
        {
            LoggerUtil.LogEntry();
            string xmlData = string.Empty;
            UsbDevice usb = null;
            try
            {
                // The device is opened per call rather than cached, so each read gets its own
                // handle, which is disposed in the finally block.
                usb = UsbDeviceProvider.GetUsbDeviceFromId(pid);
                if (null != usb)
                {
                    LoggerUtil.LogInfo("Detected USB device from PID=" + pid);
                    await HttpUtil.UsbBulkWriteAsync(usb, uri);
                    await Task.Delay(2000);
                    // The reply is returned as read, without checking whether it holds a status
                    // line or well-formed XML; parsing is left to the caller.
                    xmlData = await HttpUtil.UsbBulkReadAsync(usb);
                }
                else
                {
                    // When no device matches the PID, the result stays empty.
                    LoggerUtil.LogInfo("Failed to detect USB device from pid=" + pid);
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            finally
            {
                usb?.Dispose();
            }
            LoggerUtil.LogExit();
            return xmlData;
        }
    }
}
