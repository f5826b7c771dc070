using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace HPUIODataProvider
{
    /// <summary>
    /// Reads a printer's status, supplies and product data from its LEDM pages. The device input is
    /// an IP address (network printer, LEDM over HTTPS) or a USB product id in decimal (USB printer,
    /// LEDM over the USB bulk pipes). Nothing is thrown: every call reports through a UIOResponse.
    /// </summary>
    public class IOServiceHelper
    {
        private const string DiscoveryTreeUri = "/DevMgmt/DiscoveryTree.xml";
        private const string ProductStatusDynUri = "/DevMgmt/ProductStatusDyn.xml";
        private const string ConsumableConfigDynUri = "/DevMgmt/ConsumableConfigDyn.xml";
        private const string ProductConfigDynUri = "/DevMgmt/ProductConfigDyn.xml";
        private const string WarrantyDynUri = "/DevMgmt/WarrantyDyn.xml";

        private const string dd = "{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}";
        private const string psdyn = "{http://www.hp.com/schemas/imaging/con/ledm/productstatusdyn/2007/10/31}";
        private const string pscat = "{http://www.hp.com/schemas/imaging/con/ledm/productstatuscategories/2007/10/31}";
        private const string ad = "{http://www.hp.com/schemas/imaging/con/ledm/alertdetails/2007/10/31}";
        private const string ccdyn = "{http://www.hp.com/schemas/imaging/con/ledm/consumableconfigdyn/2007/11/19}";
        private const string prdcfgdyn = "{http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05}";

        /// <summary>
        /// dd:MarkerColor words and the ink keys they give; a multi-color cartridge such as
        /// "CyanMagentaYellow" gives each of its colors.
        /// </summary>
        private static readonly string[,] markerColors = { { "Cyan", "C" }, { "Magenta", "M" }, { "Yellow", "Y" }, { "Black", "K" } };

        private readonly DeviceConnection connection;
        private readonly string ipOrPid;

        /// <summary>
        /// Tells a USB product id from an IP address and checks that the printer answers its LEDM
        /// discovery tree; response is FAILURE with a message otherwise.
        /// </summary>
        public IOServiceHelper(string deviceInput, out UIOResponse response)
        {
            LoggerUtil.LogEntry("deviceInput=" + deviceInput);
            response = new UIOResponse();
            try
            {
                string input = deviceInput?.Trim();
                if (uint.TryParse(input, NumberStyles.None, CultureInfo.InvariantCulture, out uint pid))
                {
                    connection = DeviceConnection.Usb;
                    ipOrPid = pid.ToString(CultureInfo.InvariantCulture);
                }
                else if (IPAddress.TryParse(input, out IPAddress address))
                {
                    connection = DeviceConnection.Network;
                    // An IPv6 address goes into the URL in brackets, without zone or port.
                    ipOrPid = input.Contains(":") ? CommonUtil.GetFormattedIpv6Address(input) : input;
                }
                else
                {
                    response.Update(UIOResponse.ResponseStatus.FAILURE, "Device input '" + deviceInput + "' is neither an IP address nor a USB product id.");
                }

                if (ipOrPid != null)
                {
                    ReadPage(DiscoveryTreeUri, out response);
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                response.Update(UIOResponse.ResponseStatus.FAILURE, e.Message);
            }
            LoggerUtil.LogExit("status=" + response.Status);
        }

        /// <summary>
        /// /DevMgmt/ProductStatusDyn.xml: StatusCategory&lt;n&gt; from each psdyn:Status/pscat:StatusCategory,
        /// and ProductStatusAlertID&lt;n&gt;, Severity&lt;n&gt;, AlertPriority&lt;n&gt; from the ad: children of
        /// each psdyn:AlertTable/psdyn:Alert, numbered from 1 in document order.
        /// </summary>
        public UIOResponse GetPrinterStatus(out Dictionary<string, string> status)
        {
            LoggerUtil.LogEntry();
            status = null;
            UIOResponse response = null;
            try
            {
                XElement page = ReadPage(ProductStatusDynUri, out response);
                if (page != null)
                {
                    status = new Dictionary<string, string>();
                    int n = 0;
                    foreach (XElement category in page.Elements(psdyn + "Status").Elements(pscat + "StatusCategory"))
                    {
                        status["StatusCategory" + ++n] = category.Value.Trim();
                    }
                    n = 0;
                    foreach (XElement alert in page.Elements(psdyn + "AlertTable").Elements(psdyn + "Alert"))
                    {
                        n++;
                        // A missing child leaves its key out; the caller then reports that alert as unreadable.
                        foreach (string name in new[] { "ProductStatusAlertID", "Severity", "AlertPriority" })
                        {
                            XElement value = alert.Element(ad + name);
                            if (value != null)
                            {
                                status[name + n] = value.Value.Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                status = null;
                response = new UIOResponse().Update(UIOResponse.ResponseStatus.FAILURE, e.Message);
            }
            LoggerUtil.LogExit("status=" + response.Status);
            return response;
        }

        /// <summary>
        /// /DevMgmt/ConsumableConfigDyn.xml: per ccdyn:ConsumableInfo with a dd:MarkerColor and a
        /// dd:ConsumablePercentageLevelRemaining, the level under each of its color keys C, M, Y, K.
        /// </summary>
        public UIOResponse GetInkLevel(out Dictionary<string, string> levels)
        {
            LoggerUtil.LogEntry();
            levels = null;
            UIOResponse response = null;
            try
            {
                XElement page = ReadPage(ConsumableConfigDynUri, out response);
                if (page != null)
                {
                    levels = new Dictionary<string, string>();
                    foreach (XElement info in page.Elements(ccdyn + "ConsumableInfo"))
                    {
                        string level = (string)info.Element(dd + "ConsumablePercentageLevelRemaining");
                        if (level != null)
                        {
                            foreach (char key in ColorKeys(info))
                            {
                                levels[key.ToString()] = level.Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                levels = null;
                response = new UIOResponse().Update(UIOResponse.ResponseStatus.FAILURE, e.Message);
            }
            LoggerUtil.LogExit("status=" + response.Status);
            return response;
        }

        /// <summary>
        /// /DevMgmt/ConsumableConfigDyn.xml: per ccdyn:ConsumableInfo with a dd:MarkerColor, its
        /// dd:ConsumableState under its color keys joined (e.g. "K", "CMY"), then "CMYK" holding every
        /// supply as "key:state" joined by commas, for the monitor.
        /// </summary>
        public UIOResponse GetSuppliesStatus(out Dictionary<string, string> status)
        {
            LoggerUtil.LogEntry();
            status = null;
            UIOResponse response = null;
            try
            {
                XElement page = ReadPage(ConsumableConfigDynUri, out response);
                if (page != null)
                {
                    status = new Dictionary<string, string>();
                    foreach (XElement info in page.Elements(ccdyn + "ConsumableInfo"))
                    {
                        string key = new string(ColorKeys(info).ToArray());
                        string state = (string)info.Element(dd + "ConsumableState");
                        if (key.Length > 0 && state != null)
                        {
                            status[key] = state.Trim();
                        }
                    }
                    status["CMYK"] = string.Join(",", status.Select(supply => supply.Key + ":" + supply.Value));
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                status = null;
                response = new UIOResponse().Update(UIOResponse.ResponseStatus.FAILURE, e.Message);
            }
            LoggerUtil.LogExit("status=" + response.Status);
            return response;
        }

        /// <summary>
        /// /DevMgmt/ProductConfigDyn.xml: prdcfgdyn:ProductInformation/dd:BornOnDate as the page gives it.
        /// </summary>
        public UIOResponse GetBornOnDate(out string bornOnDate)
        {
            LoggerUtil.LogEntry();
            UIOResponse response = ReadProductInformation(out Dictionary<string, string> values, "BornOnDate");
            bornOnDate = values?["BornOnDate"];
            LoggerUtil.LogExit("bornOnDate=" + bornOnDate);
            return response;
        }

        /// <summary>
        /// /DevMgmt/WarrantyDyn.xml: the first dd:WarrantyStatus (active, expired, void or revoked)
        /// anywhere in the page.
        /// </summary>
        public UIOResponse GetDeviceWarrantyStatus(out string status)
        {
            LoggerUtil.LogEntry();
            status = null;
            UIOResponse response = null;
            try
            {
                XElement page = ReadPage(WarrantyDynUri, out response);
                if (page != null)
                {
                    status = ((string)page.Descendants(dd + "WarrantyStatus").FirstOrDefault())?.Trim();
                    if (status == null)
                    {
                        response.Update(UIOResponse.ResponseStatus.FAILURE, WarrantyDynUri + " has no dd:WarrantyStatus.");
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                status = null;
                response = new UIOResponse().Update(UIOResponse.ResponseStatus.FAILURE, e.Message);
            }
            LoggerUtil.LogExit("status=" + status);
            return response;
        }

        /// <summary>
        /// /DevMgmt/ProductConfigDyn.xml: SerialNumber and ProductNumber from
        /// prdcfgdyn:ProductInformation/dd:SerialNumber and dd:ProductNumber.
        /// </summary>
        public UIOResponse GetProductInformation(out Dictionary<string, string> productInformation)
        {
            LoggerUtil.LogEntry();
            UIOResponse response = ReadProductInformation(out productInformation, "SerialNumber", "ProductNumber");
            LoggerUtil.LogExit("status=" + response.Status);
            return response;
        }

        /// <summary>
        /// Reads the named dd: children of prdcfgdyn:ProductInformation; values stays null and the
        /// response is FAILURE when the page cannot be read or one of them is missing.
        /// </summary>
        private UIOResponse ReadProductInformation(out Dictionary<string, string> values, params string[] names)
        {
            values = null;
            UIOResponse response = null;
            try
            {
                XElement page = ReadPage(ProductConfigDynUri, out response);
                if (page != null)
                {
                    XElement information = page.Descendants(prdcfgdyn + "ProductInformation").FirstOrDefault();
                    Dictionary<string, string> found = new Dictionary<string, string>();
                    foreach (string name in names)
                    {
                        string value = (string)information?.Element(dd + name);
                        if (value == null)
                        {
                            response.Update(UIOResponse.ResponseStatus.FAILURE, ProductConfigDynUri + " has no prdcfgdyn:ProductInformation/dd:" + name + ".");
                            return response;
                        }
                        found[name] = value.Trim();
                    }
                    values = found;
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                response = new UIOResponse().Update(UIOResponse.ResponseStatus.FAILURE, e.Message);
            }
            return response;
        }

        /// <summary>
        /// The ink keys of a ccdyn:ConsumableInfo, from its dd:MarkerColor.
        /// </summary>
        private static IEnumerable<char> ColorKeys(XElement info)
        {
            string color = (string)info.Element(dd + "MarkerColor") ?? string.Empty;
            for (int i = 0; i < markerColors.GetLength(0); i++)
            {
                if (color.Contains(markerColors[i, 0]))
                {
                    yield return markerColors[i, 1][0];
                }
            }
        }

        /// <summary>
        /// Fetches one LEDM page over HTTPS or USB (LedmHelper.HttpGetRequest) and parses it; null and
        /// a FAILURE response when the printer does not answer or the reply is not XML.
        /// </summary>
        private XElement ReadPage(string path, out UIOResponse response)
        {
            XElement page = null;
            response = new UIOResponse();
            try
            {
                string xml = LedmHelper.HttpGetRequest(connection, ipOrPid, new Uri("https://" + ipOrPid + path));
                page = XElement.Parse(xml);
                response.Update(UIOResponse.ResponseStatus.SUCCESS, "Read " + path + " from " + ipOrPid + ".");
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                response.Update(UIOResponse.ResponseStatus.FAILURE, "Printer " + ipOrPid + " did not answer " + path + ": " + e.Message);
            }
            return page;
        }
    }
}
