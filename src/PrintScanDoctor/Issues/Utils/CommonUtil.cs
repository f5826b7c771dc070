/*
 * Static helpers for printer diagnostics: they read printer values from the registry, list
 * installed print queues through Windows device enumeration, parse model numbers and host names
 * out of device names, and compare them with queue data. GetInstalledPrintQueuesList builds the
 * PrintQueue records. PnPGetInstalledPrintQueuesList and GetDeviceContainerProperties then write
 * more fields onto those same objects, and the matching methods read their QueueName, DriverName
 * and DxpModelNumber. Every asynchronous Windows or helper call is run on the thread pool and
 * blocked on with Wait, so callers get plain synchronous results. The rest handles temp-folder
 * files and zip archives, flattens exceptions into error strings, reads WMI values and maps status
 * strings to enums.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.SharedLibrary.Data_Providers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Enumeration.Pnp;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// The class holds no fields, so nothing is cached between calls: each enumeration method
    /// queries the device stack again every time it is called.
    /// </summary>
    static class CommonUtil
    {
        /**
         * Generic method to get values from registry 
         */
        internal static string ReadRegistryPnpData(string strPrinterName, string key)
        {
            LoggerUtil.LogEntry($"strPrinterName={strPrinterName}, key={key}");
            string value = string.Empty;
            // An empty name returns "" before LogExit, so the log shows an entry with no matching
            // exit.
            if (string.IsNullOrEmpty(strPrinterName))
            {
                return value;
            }

            // The printer name becomes one path segment under the Printers key, and the value is
            // read from that printer's PnPData subkey.
            string sRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + strPrinterName + @"\PnPData";
            try
            {
                // A lookup failure is logged and leaves value as "", so callers cannot tell a
                // missing value from a failed read.
                value = RegistryUtil.GetRegistryValue(sRegPath, key);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit();
            return value;
        }

        internal static string GetHardwareId(string strPrinterName)
        {
            string hwId = "";
            // Queues that PrintQueueHelper reports as standard OS queues always get "", and the
            // registry is not read for them.
            if (!PrintQueueHelper.IsStandardOSPrintQueue(strPrinterName))
            {
                hwId = ReadRegistryPnpData(strPrinterName, "HardwareID");
            }
            return hwId;
        }

        internal static string GetDeviceInstanceId(string strPrinterName)
        {
            return ReadRegistryPnpData(strPrinterName, "DeviceInstanceId");
        }

        internal static string ReadPrintersRegistryData(string strPrinterName, string key)
        {
            LoggerUtil.LogEntry($"strPrinterName={strPrinterName}, key={key}");
            string value = string.Empty;
            if (string.IsNullOrEmpty(strPrinterName))
            {
                return value;
            }

            // The path is the same as in ReadRegistryPnpData but stops at the printer's own key,
            // so values such as "Printer Driver" are read directly from it.
            string sRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + strPrinterName;
            try
            {
                value = RegistryUtil.GetRegistryValue(sRegPath, key);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit();
            return value;
        }

        internal static string GetPrinterDriverFromRegistry(string strPrinterName)
        {
            return ReadPrintersRegistryData(strPrinterName, "Printer Driver");
        }

        internal static string ReadDeviceInfoPropertyStringValue(DeviceInformation deviceInfo, string key)
        {
            string valueString = string.Empty;
            object value;
            // The result of TryGetValue is ignored; a missing key leaves value null, which gives
            // "".
            deviceInfo.Properties.TryGetValue(key, out value);
            if (value != null)
            {
                valueString = value.ToString();
            }
            return valueString;
        }

        /// <summary>
        /// Same as the DeviceInformation reader, but it works on a PnpObject's property store. Any
        /// exception is logged and then thrown again to the caller, not swallowed.
        /// </summary>
        internal static string ReadPnpInfoPropertyStringValue(PnpObject pnpObj, string key)
        {
            string valueString = string.Empty;
            try
            {
                object value;
                pnpObj.Properties.TryGetValue(key, out value);
                if (value != null)
                {
                    valueString = value.ToString();
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                throw e;
            }

            return valueString;
        }

        internal static string ReadPnpInfoPropertyStringValueArray(PnpObject pnpObj, string key)
        {
            string valueString = string.Empty;
            try
            {
                object value;
                pnpObj.Properties.TryGetValue(key, out value);
                if (value != null)
                {
                    // The stored value is treated as a string array. Each element gets a trailing
                    // comma, so {"A","B"} becomes "A,B," and a missing key gives "".
                    foreach (string strValue in value as string[])
                    {
                        valueString = valueString + strValue.ToString() + ",";
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                throw e;
            }

            return valueString;
        }

        /// <summary>
        /// Returns only the display names from GetInstalledPrintQueuesList, in enumeration order.
        /// The list stays null, not empty, when no queue is found or enumeration failed.
        /// </summary>
        internal static List<string> GetInstalledPrintQueues()
        {
            List<string> qList = null;
            var printqlist = GetInstalledPrintQueuesList();

            foreach (PrintQueue pQueue in printqlist ?? Enumerable.Empty<PrintQueue>())
            {
                qList = qList ?? new List<string>();
                qList.Add(pQueue.QueueName);
            }

            return qList;
        }

        internal static List<PrintQueue> GetInstalledPrintQueuesList()
        {
            List<PrintQueue> qlist = null;
            try
            {
				// The filter selects device interfaces by the class GUID in the query and asks for
				// the extra properties named in DeviceInfoVocabulary. Task.Run plus Wait turns the
				// WinRT call into a blocking one, and faults arrive wrapped in an
				// AggregateException.
				var task = Task.Run(async () => await DeviceInformation.FindAllAsync("System.Devices.InterfaceClassGuid:=\"{0ecef634-6ef0-472a-8085-5ad023ecbccd}\"",
							 DeviceInfoVocabulary.RequestedPrintQueueAdditionalProperties));
				task.Wait();
				var devices = task.Result;

				// The list is created lazily on the first device, so zero results return null.
				// Each device adds exactly one PrintQueue with its ids, display name, driver, port
				// and default flag.
				foreach (DeviceInformation device in devices ?? Enumerable.Empty<DeviceInformation>())
                {
                    qlist = qlist ?? new List<PrintQueue>();
                    string queueId = ReadDeviceInfoPropertyStringValue(device, "System.Devices.DeviceInstanceId");
                    string queueContainerId = ReadDeviceInfoPropertyStringValue(device, "System.Devices.ContainerId");
                    string valueString = ReadDeviceInfoPropertyStringValue(device, "System.ItemNameDisplay");
                    string driverName = ReadDeviceInfoPropertyStringValue(device, "System.DeviceInterface.PrinterDriverName");
                    string portName = ReadDeviceInfoPropertyStringValue(device, "System.DeviceInterface.PrinterPortName");

                    qlist.Add(new PrintQueue()
                    {
                        QueueInstanceId = queueId,
                        QueueContainerId = queueContainerId,
                        QueueName = valueString,
                        DriverName = driverName,
                        PortName = portName,
                        IsDefault = device.IsDefault
                    });
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            return qlist;
        }
        internal static List<PrintQueue> PnPGetInstalledPrintQueuesList()
        {
            List<PrintQueue> qlist = null;
            try
            {
                // The base list comes first, because each PnP device is matched to a queue already
                // in it. When that list is null, no PnP query is made.
                qlist = GetInstalledPrintQueuesList();

                if (qlist == null)
                {
                    LoggerUtil.LogInfo("GetInstalledPrintQueuesList return null list");
                    return qlist;
                }

				// This lists every PnP device whose System.Devices.Parent contains "Print" (the ~~
				// operator is a substring match) and asks for the extra PnP properties.
				var task = Task.Run(async () => await PnpObject.FindAllAsync(PnpObjectType.Device,
							DeviceInfoVocabulary.RequestedPrintQueuePnPAdditionalProperties, "System.Devices.Parent:~~\"Print\""));
				task.Wait();
				var pnpDevices = task.Result;

				foreach (PnpObject pnpDeviceObj in pnpDevices ?? Enumerable.Empty<PnpObject>())
                {
                    string valueString = string.Empty;
                    object value;
                    // The value under this property key is compared with QueueName. A device
                    // without it gets "" and so matches only a queue whose name is also "".
                    pnpDeviceObj.Properties.TryGetValue("{A45C254E-DF1C-4EFD-8020-67D146A850E0},14", out value);
                    if (value != null)
                    {
                        valueString = value.ToString();
                    }

                    // Only the first queue with an exactly equal name is enriched. Devices that
                    // match no queue are skipped, and queues that no device matches keep null for
                    // all of these fields.
                    PrintQueue qData = qlist.FirstOrDefault(queue => queue.QueueName == valueString);
                    if (qData != null)
                    {
                        // Each read below can throw after logging. The outer catch then stops
                        // enrichment, so earlier queues are filled while later ones are left as
                        // they were.
                        qData.Parent = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "System.Devices.Parent");
                        qData.IsNetworkConnected = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "System.Devices.IsNetworkConnected");
                        qData.Category = ReadPnpInfoPropertyStringValueArray(pnpDeviceObj, "System.Devices.CategoryIds");
                        qData.Manufacturer = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},13");
                        qData.DriverDate = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},2");
                        qData.DriverVersion = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},3");
                        qData.DriverDesc = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},4");
                        qData.DriverProvider = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},9");
                        qData.DeviceClass = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},9");
                        qData.InstallState = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},36");
                        qData.DeviceHasProblem = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "System.Devices.DeviceHasProblem");
                        qData.NotWorkingProperly = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "System.Devices.NotWorkingProperly");
                        qData.PrinterDriverDirectory = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "System.DeviceInterface.PrinterDriverDirectory");
                        qData.DriverInfName = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},5");
                        qData.MatchingDeviceId = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},8");
                        qData.DeviceClassGuid = ReadPnpInfoPropertyStringValue(pnpDeviceObj, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},10");
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            return qlist;
        }

        internal static PrintQueue GetDeviceContainerProperties(string printQueueName, List<PrintQueue> printQueueList = null)
        {
            // A null list from enumeration gives no queue data. Errors from the wait below go to
            // the caller uncaught.
            printQueueList = printQueueList ?? GetInstalledPrintQueuesList();
            // A queue name that is not in the list returns null and skips the container query.
            var printQueueData = printQueueList?.FirstOrDefault(qData => qData.QueueName == printQueueName);            

            if (printQueueData != null)
            {
				// The container is looked up by the QueueContainerId saved during enumeration.
				// Only the model name and number are requested for it.
				var task = Task.Run(async () => await
							PnpObject.CreateFromIdAsync(PnpObjectType.DeviceContainer, printQueueData.QueueContainerId, 
							DeviceInfoVocabulary.RequestedContainerPnpProperties));
				task.Wait();
				var deviceContainer = task.Result;

				if (deviceContainer != null)
                {
                    // These writes change the PrintQueue object inside the list, so a caller that
                    // passed its own list sees the Dxp fields set on that list's entry.
                    printQueueData.DxpModelName = ReadPnpInfoPropertyStringValue(deviceContainer, "System.Devices.ModelName");
                    printQueueData.DxpModelNumber = ReadPnpInfoPropertyStringValue(deviceContainer, "System.Devices.ModelNumber");
                }
            }

            return printQueueData;
        }

        /// <summary>
        /// The result is the first space-separated token that has at least two digits. With
        /// excludeAlphaChars it is reduced to that token's digits before the first '-'. Null or
        /// empty input gives "".
        /// </summary>
        internal static string ExtractModelNumber(string modelName, bool excludeAlphaChars = false, bool isUSBDevice=false)
        {
            string modelNumber = string.Empty;

            if (string.IsNullOrEmpty(modelName))
            {
                return modelNumber;
            }

            string modelNameSubstring = modelName;


            //Source: HP Printer Model Name(P1)(MODEL NUMBER)-> Fetch string between parenthesis character
            //Source: HP Printer Model Name (Friendly name USB) -> leave string as is.
            // Source: HP ENVY 4520 series [HPID4520(20B817)]-> Fetch String between brackets for any characters preceded by a "."  
            // Source: HP Deskjet 3700 series - Copy1

            if (!isUSBDevice)
            {
                // For non-USB names that contain both parentheses, only the text between the first
                // '(' and the next ')' is searched. For example, "Series 3700 (XY 3755)" narrows
                // to "XY 3755".
                if (modelName.Contains("(") && modelName.Contains(")"))
                {
                    char[] charSeparators = { '(', ')' };
                    modelNameSubstring = modelName.Split(charSeparators)[1];
                }
            }

            // Continuing the example: "XY" has no digits, "3755" has four, so the result is
            // "3755". Without parentheses, "Deskjet 3700 series - Copy1" yields "3700".
            string[] subStrings = modelNameSubstring.Split(' ');
            foreach (string subString in subStrings)
            {
                if(IsModelNumber(subString))
                {
                    modelNumber = subString;
                    break;
                }
            }

            // For example, the token "M436n-A" becomes "M436n" after the split, and then "436"
            // after keeping only digits. When no token qualified, the result stays "".
            if (excludeAlphaChars)
            {
                string numericString = "";

                modelNumber = modelNumber.Split('-')[0];
                string subString = modelNumber.Split('-')[0];
                for (int i = 0; i < subString.Length; i++)
                {
                    char c = subString[i];
                    if (Char.IsDigit(c))
                        numericString += c;
                }
                modelNumber = numericString;
            }
            LoggerUtil.LogInfo($"modelName={modelName}, modelNumber={modelNumber}");
            return modelNumber;
        }

        /// <summary>
        /// Digits are counted anywhere in the token and it returns true as soon as the second one
        /// is seen, so "A1B2" qualifies and "A1B" does not.
        /// </summary>
        static bool IsModelNumber(string substring)
        {
            if (string.IsNullOrEmpty(substring))
            {
                return false;
            }

            int digitCnt = 0;
            foreach (char c in substring)
            {
                if (Char.IsDigit(c))
                {
                    digitCnt++;
                }

                if (digitCnt >= 2)
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsModelMatchingWithPrintQueueData(PrintQueue queueData, string modelNameOrNumber)
        {
            if (!string.IsNullOrEmpty(modelNameOrNumber))
            {
                // Both checks are ordinal, case-sensitive substring tests, so "m436" does not
                // match a queue named "... M436 ...". An empty or null model gives false.
                if (queueData.QueueName.Contains(modelNameOrNumber) || queueData.DriverName.Contains(modelNameOrNumber))
                {
                    LoggerUtil.LogInfo($"Queue name/Driver name matching with Model name. modelNameOrNumber={modelNameOrNumber}");
                    return true;
                }
            }
            LoggerUtil.LogInfo($"Queue name/Driver name not matching with model name. modelNameOrNumber={modelNameOrNumber}");
            return false;
        }

		internal static bool IsModelNumberMatchingWithDxpModelName(PrintQueue queueData, string modelName)
        {
			string modelNumber = ExtractModelNumber(modelName);
            // The model number is extracted from modelName with default options. It must be
            // non-empty and must appear inside the container's DxpModelNumber, which
            // GetDeviceContainerProperties fills.
            if (!string.IsNullOrEmpty(modelNumber) && queueData.DxpModelNumber.Contains(modelNumber))
            {
                LoggerUtil.LogInfo($"Print Queue Dxp Model number matching with model number. modelNumber={modelNumber}");
                return true;
            }

            return false;
		}

		internal static bool IsTrimmedModelNumberMatchingWithPrintQueueData(PrintQueue queueData, string modelName)
        {
			// This uses the digits-only model number. For "Pro M436n", "436" is searched as a
			// substring of the queue name, the driver name and the Dxp model number, and any one
			// hit gives true.
			string modelNumber = ExtractModelNumber(modelName, true);
            if (!string.IsNullOrEmpty(modelNumber))
            {
                if (queueData.QueueName.Contains(modelNumber) || queueData.DriverName.Contains(modelNumber) || queueData.DxpModelNumber.Contains(modelNumber))
                {
					LoggerUtil.LogInfo($"Trimmed model number matching with Queue data. trimmedModelNumber={modelNumber}");
					return true;
                }
            }
            return false;
        }

        // Any address that you enter in the URL must be enclosed in brackets([]), because the address contains colons. 
        // These brackets are necessary to preserve the correct interpretation of the colon as a part of the address.
        // The addresses can also contain a percent-sign character(%) preceded by a 
        // zone identifier(for IPv6 link-local addresses only) and percent-encoded values.
        internal static string GetFormattedIpv6Address(string rawIpv6Address)
        {
            // The text after the first '[' is kept, then the text before the next ']', then the
            // text before any '%' zone suffix. So "[X%Z]:P" becomes "X" and is returned as "[X]".
            if (rawIpv6Address.Contains('['))
            {
                rawIpv6Address = rawIpv6Address.Split('[')[1];
            }

            if (rawIpv6Address.Contains(']'))
            {
                rawIpv6Address = rawIpv6Address.Split(']')[0];
            }
 
            if (rawIpv6Address.Contains('%'))
            {
                rawIpv6Address = rawIpv6Address.Split('%')[0];
            }

            return "[" + rawIpv6Address + "]";
        }

        // Model name is extracted only for network devices
        internal static string ExtractModelNameAndHostName(string deviceFullName, out string hostname, out string mdnsHostname)
        {
            // Three outputs are filled from one name. Only one of hostname or mdnsHostname is set,
            // depending on which branch matches, and null or empty input leaves all three "".
            string modelName = "";
            hostname = "";
            mdnsHostname = "";

            if (string.IsNullOrEmpty(deviceFullName))
            {
                return modelName;
            }

            // SNMP or Bi-DI discovered Printer device names can be string similar to the following.
            // 1. HP DeskJet 3830 SNMP Enabled Driver BIDI (60B036824899) - Copy1
            // 2. HP ENVY 4520 series [HPID4520(20B817)]

            // mDNS discovered Printer device names can be string similar to the following.
            // 1. HPE85FCA (HP DeskJet 3830 series)
            // 2. HP ENVY 4520 series [HPID4520(20B817)]

            if (deviceFullName.Contains("(") && !deviceFullName.Contains("["))
            {
                // Splitting on both parentheses puts the text before '(' in part 0 and the first
                // bracketed text in part 1. From part 0, only the text before the first '.' is
                // kept as the hostname.
                char[] charSeparators = { '(', ')' };
                string[] subStrings = deviceFullName.Split(charSeparators);

                try
                {
                    hostname = subStrings[0].Trim().Split('.')[0];
                    modelName = subStrings[1].Trim();

                    // The shorter of the two pieces is taken as the hostname. For "Model 3830
                    // Driver (ABC123) - Copy1", part 0 "Model 3830 Driver" is longer than
                    // "ABC123", so they swap: the hostname becomes "ABC123" and the model becomes
                    // "Model 3830 Driver".
                    if (hostname.Length > modelName.Length)
                    {
                        string tempName = hostname;
                        hostname = modelName;
                        modelName = tempName;
                    }
                }
                catch (Exception e)
                {
                    LoggerUtil.LogException(e);
                }
            }
            else if (deviceFullName.Contains("["))
            {
                // The text before '[' is the model. The first bracketed text goes to mdnsHostname,
                // and hostname stays "".
                char[] charSeparators = { '[', ']' };
                string[] subStrings = deviceFullName.Split(charSeparators);

                try
                {
                    modelName = subStrings[0].Trim();
                    // For "HP ENVY 4520 series [HPID4520(20B817)]" this yields model "HP ENVY 4520
                    // series" and mdnsHostname "HPID4520(20B817)". A name with '[' always comes
                    // here, even when the bracket holds a '('.
                    mdnsHostname = subStrings[1].Trim();
                }
                catch (Exception e)
                {
                    LoggerUtil.LogException(e);
                }
            }

            return modelName;
        }
        internal static string GetMatchingMopriaQueue(string queueName)
        {
            string matchingQueue = null;
            char openingBracket = '(';
            char closingBracket = ')';

            // The candidate names come from PrintScanDoctor.GetInstalledPrintQueues, which is read
            // before the try, so a failure there goes to the caller.
            List<string> installedPrinterNames = PrintScanDoctor.GetInstalledPrintQueues();

            //eg. queueName="HP Universal PrintDriver (HP MFP M436)", find queue ending/containing "HP MFP M436" ie. "(HP MFP M436)"
            try
            {
                if (queueName.Contains(openingBracket) && queueName.Contains(closingBracket))
                {
                    char[] charSeparators = { openingBracket, closingBracket };
                    // Part 1 is the text inside the first parentheses, trimmed. The first
                    // installed name that contains it, as an ordinal substring, is returned. A
                    // null name or list throws inside the try and is logged, and the result is
                    // null.
                    string searchStr = queueName.Split(charSeparators)[1].Trim();

                    foreach (string printerName in installedPrinterNames)
                    {
                        if (printerName.Contains(searchStr))
                        {
                            matchingQueue = printerName;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            return matchingQueue;
        }

        internal static bool IsValidPrintQueue(string requestedQueueName)
        {
            bool bFlagValidPrintQueue = false;
            if (string.IsNullOrEmpty(requestedQueueName))
            {
                return bFlagValidPrintQueue;
            }

            IEnumerable<string> qlist = PrintScanDoctor.GetInstalledPrintQueues();
            // A null list counts as empty. The comparison is exact and case-sensitive, so names
            // differing only in case are treated as invalid.
            foreach (string queueName in qlist ?? Enumerable.Empty<string>())
            {
                if (queueName.Equals(requestedQueueName))
                {
                    bFlagValidPrintQueue = true;
                    break;
                }
            }

            return bFlagValidPrintQueue;
        }

        internal static bool IsValidPrintQueue(PsdrTestRequest psdrTestRequest)
        {
            // A null request gives a null name. That fails the exact check, and the Mopria search
            // then finds no match, so the result is false.
            string queueName = psdrTestRequest?.PrintQueueName;
            if (IsValidPrintQueue(queueName))
            {
                return true;
            }
            else
            {
                string matchingMopriaQueue = GetMatchingMopriaQueue(queueName);
                if(matchingMopriaQueue != null)
                {
                    LoggerUtil.LogInfo($"Updating print queue name in the request from {psdrTestRequest.PrintQueueName} to {matchingMopriaQueue}");
                    // This changes the caller's request: later code sees the installed queue's
                    // name in place of the one it sent.
                    psdrTestRequest.PrintQueueName = matchingMopriaQueue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This returns the part of a network printer name that the host name is taken from, or ""
        /// when the name has neither parentheses nor square brackets.
        /// </summary>
        internal static string ExtractHostNameFromModelName(string modelName)
        {
            LoggerUtil.LogEntry($"modelName={modelName}");
            string hostName = string.Empty;
            if (string.IsNullOrEmpty(modelName))
            {
                return hostName;
            }

            // guideline to extract hostname from network printer name, example: "BRN700ADESK012CN. (HP Designjet T2600 series) (996531)" , "HPE85FCA[HPE85FCA(1wrl)]"

            if (modelName.Contains("(") && modelName.Contains(")") && !modelName.Contains("["))
            {
                char[] charSeparatorsDiscovery = { ' ', '.' };
                // Splitting on spaces and dots keeps the leading word. "NAME. (Model series)
                // (996531)" gives "NAME".
                hostName = modelName.Split(charSeparatorsDiscovery)[0].Trim();
            }
            else if (modelName.Contains("[") && modelName.Contains("]"))
            {
                char[] charSeparators = { '[', ']' };
                // "HPE85FCA[HPE85FCA(1wrl)]" gives the bracket content "HPE85FCA(1wrl)".
                hostName = modelName.Split(charSeparators)[1].Trim();
            }

            LoggerUtil.LogExit($"hostName={hostName}");
            return hostName;
        }

        internal static void TryDeleteFolderFromTempDirectory(String folderName)
        {
            LoggerUtil.LogEntry();
            bool sucess = false;
            try
            {
                // GetTempPath ends with a directory separator, so appending folderName gives a
                // direct child of the temp folder.
                string tempFolder = Path.GetTempPath() + folderName;
                if(Directory.Exists(tempFolder))
                {
                    // The recursive delete removes the folder with all its contents. If the folder
                    // is absent, nothing happens and nothing is logged as an error.
                    Directory.Delete(tempFolder, true);
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"Folder delete operation was {sucess}");
        }

        internal static void TryDeleteFileFromTempDirectory(string fileName)
        {
            LoggerUtil.LogEntry();
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return;
            }

            bool sucess = false;
            try
            {
                // The path is used exactly as passed and is not joined to the temp folder, so
                // callers must give a full path. Whitespace or empty input returns before the
                // delete.
                File.Delete(fileName);
                sucess = true;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit($"File delete operation was {sucess} for {fileName}");
        }

        internal static bool ExtractArchive(string archiveFileName, out string destinationFolder)
        {
            LoggerUtil.LogEntry();
            bool isExtracted = true;
            destinationFolder = String.Empty;
            try
            {
                // The folder is named after the archive without its extension, so "logs.zip"
                // extracts to "<temp>logs". A name with no file part skips extraction, returns
                // true and leaves destinationFolder "".
                string dirName = Path.GetFileNameWithoutExtension(archiveFileName);
                if (!String.IsNullOrEmpty(dirName))
                {
                    // An old extraction folder is cleared first because ExtractToDirectory fails
                    // when a file it would write already exists.
                    TryDeleteFolderFromTempDirectory(dirName);
                    destinationFolder = GetTempFolderPath() + dirName;
                    ZipFile.ExtractToDirectory(archiveFileName, destinationFolder);
                }
            }
            catch (Exception e)
            {
                isExtracted = false;
                // On failure the exception is rethrown with context from AddErrorContext, so
                // errors reach callers as exceptions and not as a false result.
                throw LoggerUtil.AddErrorContext(e, nameof(ExtractArchive));
            }
            LoggerUtil.LogExit($"isExtracted :  {isExtracted}");

            return isExtracted;
        }

        internal static string GetTempFolderPath()
        {
            return System.IO.Path.GetTempPath();
        }

        /// <summary>
        /// The result is the value stored under internalErrorKey in the exception's Data, then
        /// "[0x&lt;hex HResult&gt;:&lt;message&gt;]". With no such entry it is just the bracketed
        /// part.
        /// </summary>
        internal static string _GetInternalErrorString(Exception e, string internalErrorKey)
        {
            string internalError = "";
            if (e.Data.Count > 0)
            {
                foreach (DictionaryEntry entry in e.Data)
                {
                    // The loop does not stop at a hit; keys in Data are unique, so at most one
                    // entry matches.
                    if (entry.Key.ToString().Equals(internalErrorKey))
                    {
                        internalError = entry.Value.ToString();
                    }
                }
            }

            // ToString("X") prints a negative HResult as its eight-digit two's-complement hex. For
            // example, -2146233088 becomes "80131500".
            internalError = internalError + "[0x" + e.HResult.ToString("X") + ":" + e.Message + "]";
            return internalError;
        }

        internal static string GetInternalErrorString(Exception ex, string internalErrorKey = "internalErrorDescription")
        {
            LoggerUtil.LogEntry();
            string internalError = "";
            if (ex is AggregateException)
            {
                // Flatten unwraps nested AggregateExceptions so each leaf exception adds its own
                // bracketed part. The parts are joined with no separator.
                foreach (Exception innerEx in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    internalError += _GetInternalErrorString(innerEx, internalErrorKey);
                }
            }
            else
            {
                internalError += _GetInternalErrorString(ex, internalErrorKey);
            }

            LoggerUtil.LogExit("Return Value : " + internalError);
            return internalError;
        }

        internal static string TryGetSubstring(string fullString, string startString, string endString)
        {
            string sub = "";
            try
            {
                // A missing startString leaves "". Only the first occurrence of endString is
                // used, even when it comes before startString. In that case Substring throws and
                // the result is "".
                int first = fullString.IndexOf(startString) + startString.Length;
                int second = fullString.IndexOf(endString);

                if (first >= startString.Length)
                {
                    // For example, "a<b>c" with "<" and ">" gives first = 2 and second = 3, so the
                    // result is "b". A missing endString makes second -1, the length is negative,
                    // Substring throws, and the result is "".
                    sub = fullString.Substring(first, second - first);
                }
            }
            catch (Exception ignored) { }
            return sub;
        }

        /// <summary>
        /// To read property values from WMI
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <param name="wmiQuery"></param>
        /// <returns></returns>
        public static string ReadWMIPropertyValue(string propertyValue, string wmiQuery)
        {
            LoggerUtil.LogEntry();
            string result = "";
            // The lambda writes into the captured result, and Wait blocks until it finishes. A
            // fault in the WMI helper reaches the caller as an AggregateException.
            Task readTask = Task.Run( async() =>
            {
                result = await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.GetWMIPropertyValue(propertyValue, wmiQuery);
            });
            readTask.Wait();
            LoggerUtil.LogExit("result="+result);
            return result;
        }

        /// <summary>
        /// Reads UUID (Universal unique Id) of the system
        /// </summary>
        /// <returns></returns>
        internal static string ReadSystemUUID()
        {
            LoggerUtil.LogEntry();
            // "unknown" is kept when the WMI read throws, so callers always get a string unless
            // the helper itself returns null.
            string systemUUID = "unknown";
            try
            {
                systemUUID = ReadWMIPropertyValue("UUID", @"SELECT * FROM Win32_ComputerSystemProduct");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                systemUUID = "unknown";
            }
            LoggerUtil.LogExit();
            return systemUUID;
        }

        /// <summary>
        /// Reads OS Name (Windows 10, Windows 7, etc..)  of the system
        /// </summary>
        /// <returns></returns>
        internal static string ReadSystemOSName()
        {           
            LoggerUtil.LogEntry();
            // The OS name is the Caption property of the first Win32_OperatingSystem result, as
            // read by the WMI helper. A failed read gives "unknown".
            string systemOSName = "unknown";
            try
            {
                systemOSName = ReadWMIPropertyValue("Caption", @"SELECT * FROM Win32_OperatingSystem");
            }
            catch (Exception ex)
            {                
                LoggerUtil.LogException(ex);
                systemOSName = "unknown";
            }            
            LoggerUtil.LogExit();
            return systemOSName;
        }

        /// <summary>
        /// Gets sub string between two strings
        /// </summary>
        /// <param name="source"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        internal static string StringSlice(string source, string begin, string end)
        {
            LoggerUtil.LogEntry();
            // Unlike TryGetSubstring, a failure here returns null and not "". For example, "x[y]z"
            // with "[" and "]" gives index1 2 and index2 3, so the result is "y".
            string subString = null;
            try
            {
                int index1, index2, count;
                // A missing begin leaves index1 below begin.Length. Failures here return null,
                // not "".
                index1 = source.IndexOf(begin) + begin.Length;
                index2 = source.IndexOf(end);
                // A missing end is also checked. An end found before begin makes count negative,
                // so Substring throws, the exception is logged, and the result is null.
                if (index1 < begin.Length || -1 == index2)
                {
                    LoggerUtil.LogInfo("Index not found");
                }
                else
                {
                    count = index2 - index1;
                    subString = source.Substring(index1, count);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return subString;
        }

        /// <summary>
        /// Returns the enum value corresponding to string printerStatus.
        /// </summary>
        /// <param name="printerStatus"></param>
        /// <returns></returns>
        internal static PrinterStatus PsdrGetPrinterStatusEnum(string printerStatus)
        {
            PrinterStatus status = PrinterStatus.unknown;
            // Matching is exact and case-sensitive. Any string not listed, including null, falls
            // to the default and maps to unknown.
            switch (printerStatus)
            {
                case "ready":
                    status = PrinterStatus.ready;
                    break;
                case "inPowerSave":
                    status = PrinterStatus.inPowerSave;
                    break;
                case "deviceInteraction":
                    status = PrinterStatus.deviceInteraction;
                    break;
                case "processing":
                    status = PrinterStatus.processing;
                    break;
                case "shuttingDown":
                    status = PrinterStatus.shuttingDown;
                    break;
                case "cancelJob":
                    status = PrinterStatus.cancelJob;
                    break;
                case "unknown":
                    status = PrinterStatus.unknown;
                    break;
                case "mediaDryTimeWait":
                    status = PrinterStatus.mediaDryTimeWait;
                    break;
                case "closeDoorOrCover":
                    status = PrinterStatus.closeDoorOrCover;
                    break;
                case "trayEmptyOrOpen":
                    status = PrinterStatus.trayEmptyOrOpen;
                    break;
                case "trayEmpty":
                    status = PrinterStatus.trayEmpty;
                    break;
                case "unexpectedTypeInTray":
                    status = PrinterStatus.unexpectedTypeInTray;
                    break;
                case "BBCMediaDuplexNotSupported":
                    status = PrinterStatus.BBCMediaDuplexNotSupported;
                    break;
                case "mediaTooShortToAutoDuplex":
                    status = PrinterStatus.mediaTooShortToAutoDuplex;
                    break;
                case "jamInPrinter":
                    status = PrinterStatus.jamInPrinter;
                    break;
                case "carriageJam":
                    status = PrinterStatus.carriageJam;
                    break;
                case "cartridgeFailure":
                    status = PrinterStatus.cartridgeFailure;
                    break;
                // Several strings share one enum value: this one maps to closeDoorOrCover,
                // "insertOrCloseTray2" maps to insertOrCloseTray, and "incorrectPrintHead" maps to
                // incompatiblePrintHead.
                case "closePrintheadLatchDoor":
                    status = PrinterStatus.closeDoorOrCover;
                    break;
                case "outputBinFull":
                    status = PrinterStatus.outputBinFull;
                    break;
                case "unexpectedSizeInTray":
                    status = PrinterStatus.unexpectedSizeInTray;
                    break;
                case "cartridgeInWrongOrder":
                    status = PrinterStatus.cartridgeInWrongOrder;
                    break;
                case "cartridgeEmpty":
                    status = PrinterStatus.cartridgeEmpty;
                    break;
                case "inkTooLowToPrime":
                    status = PrinterStatus.inkTooLowToPrime;
                    break;
                case "inkSystemFailed":
                    status = PrinterStatus.inkSystemFailed;
                    break;
                case "insertOrCloseTray2":
                    status = PrinterStatus.insertOrCloseTray;
                    break;
                case "badDuplexerConnection":
                    status = PrinterStatus.badDuplexerConnection;
                    break;
                case "outputBinClosed":
                    status = PrinterStatus.outputBinClosed;
                    break;
                case "nonHPSupplyDetected":
                    status = PrinterStatus.nonHPSupplyDetected;
                    break;
                case "sizeMismatchInTray":
                    status = PrinterStatus.sizeMismatchInTray;
                    break;
                case "pickMotorStalled":
                    status = PrinterStatus.pickMotorStalled;
                    break;
                case "initializing":
                    status = PrinterStatus.initializing;
                    break;
                case "mediaUpsideDown":
                    status = PrinterStatus.mediaUpsideDown;
                    break;
                case "massStorageFilesFound":
                    status = PrinterStatus.massStorageFilesFound;
                    break;
                case "inputTrayFailedToDisengage":
                    status = PrinterStatus.inputTrayFailedToDisengage;
                    break;
                case "inputTrayFailedToEngage":
                    status = PrinterStatus.inputTrayFailedToEngage;
                    break;               
                case "printFailure":
                    status = PrinterStatus.printFailure;
                    break;
                case "calibrating":
                    status = PrinterStatus.calibrating;
                    break;
                case "cartridgeAltered":
                    status = PrinterStatus.cartridgeAltered;
                    break;
                case "cartridgeCounterfeit":
                    status = PrinterStatus.cartridgeCounterfeit;
                    break;
                case "cartridgeCounterfeitQuestion":
                    status = PrinterStatus.cartridgeCounterfeitQuestion;
                    break;
                case "cartridgeExpired":
                    status = PrinterStatus.cartridgeExpired;
                    break;
                case "cartridgeMissing":
                    status = PrinterStatus.cartridgeMissing;
                    break;
                case "cartridgeMissingOrJam":
                    status = PrinterStatus.cartridgeMissingOrJam;
                    break;
                case "cartridgeRefilled":
                    status = PrinterStatus.cartridgeRefilled;
                    break;
                case "cartridgeVeryLow":
                    status = PrinterStatus.cartridgeVeryLow;
                    break;
                case "cartridgeLow":
                    status = PrinterStatus.cartridgeLow;
                    break;
                case "connectingToWeb":
                    status = PrinterStatus.connectingToWeb;
                    break;
                case "copying":
                    status = PrinterStatus.copying;
                    break;
                case "copyJobError":
                    status = PrinterStatus.copyJobError;
                    break;
                case "downloadingFromWeb":
                    status = PrinterStatus.downloadingFromWeb;
                    break;
                case "failedPrintHead":
                    status = PrinterStatus.failedPrintHead;
                    break;
                case "faxBusy":
                    status = PrinterStatus.faxBusy;
                    break;
                case "faxConnecting":
                    status = PrinterStatus.faxConnecting;
                    break;
                case "faxDialing":
                    status = PrinterStatus.faxDialing;
                    break;
                case "faxProcessing":
                    status = PrinterStatus.faxProcessing;
                    break;
                case "genuineHP":
                    status = PrinterStatus.genuineHP;
                    break;
                case "incompatibleConsumable":
                    status = PrinterStatus.incompatibleConsumable;
                    break;
                case "incompatiblePrintHead":
                    status = PrinterStatus.incompatiblePrintHead;
                    break;
                case "incorrectCartridge":
                    status = PrinterStatus.incorrectCartridge;
                    break;
                case "incorrectPrintHead":
                    status = PrinterStatus.incompatiblePrintHead;
                    break;
                case "missingPrintHead":
                    status = PrinterStatus.missingPrintHead;
                    break;
                case "misprint":
                    status = PrinterStatus.misprint;
                    break;
                case "replaceCartridgeOut":
                    status = PrinterStatus.replaceCartridgeOut;
                    break;
                case "singleCartridgeMode":
                    status = PrinterStatus.singleCartridgeMode;
                    break;
                case "unsupportedCartridge":
                    status = PrinterStatus.unsupportedCartridge;
                    break;
                case "upgrading":
                    status = PrinterStatus.upgrading;
                    break;
                case "usedConsumable":
                    status = PrinterStatus.usedConsumable;
                    break;
                case "scannerAdfDoorOpen":
                    status = PrinterStatus.scannerAdfDoorOpen;
                    break;
                case "scannerAdfEmpty":
                    status = PrinterStatus.scannerAdfEmpty;
                    break;
                case "scannerAdfJam":
                    status = PrinterStatus.scannerAdfJam;
                    break;
                case "supplyForwardIncompatible":
                    status = PrinterStatus.supplyForwardIncompatible;
                    break;
                case "calibrationRequired":
                    status = PrinterStatus.calibrationRequired;
                    break;
                case "leftDoorOpen":
                    status = PrinterStatus.leftDoorOpen;
                    break;
                case "insertOrCloseTray":
                    status = PrinterStatus.insertOrCloseTray;
                    break;
                case "antiTheftEnabledSupplyDetected":
                    status = PrinterStatus.antiTheftEnabledSupplyDetected;
                    break;
                case "printerError":
                    status = PrinterStatus.printerError;
                    break;
                case "scannerError":
                    status = PrinterStatus.scannerError;
                    break;
                case "defectiveMemory":
                    status = PrinterStatus.defectiveMemory;
                    break;
                case "insufficientMemory":
                    status = PrinterStatus.insufficientMemory;
                    break;
                case "memoryCardError":
                    status = PrinterStatus.memoryCardError;
                    break;
                case "memoryCardPhotosNotFound":
                    status = PrinterStatus.memoryCardPhotosNotFound;
                    break;
                case "upgradeFailed":
                    status = PrinterStatus.upgradeFailed;
                    break;
                case "faxBlocking":
                    status = PrinterStatus.faxBlocking;
                    break;
                case "faxSendError":
                    status = PrinterStatus.faxSendError;
                    break;
                case "faxT30CommError":
                    status = PrinterStatus.faxT30CommError;
                    break;
                case "faxErrorStorageFull":
                    status = PrinterStatus.faxErrorStorageFull;
                    break;
                case "faxReceiveError":
                    status = PrinterStatus.faxReceiveError;
                    break;
                case "scannerAdfMispick":
                    status = PrinterStatus.scannerAdfMispick;
                    break;
                case "tonerSealInPlace":
                    status = PrinterStatus.tonerSealInPlace;
                    break;
                case "rearShippingMaterialInPlace":
                    status = PrinterStatus.rearShippingMaterialInPlace;
                    break;
                case "scanToDestinationNotSet":
                    status = PrinterStatus.scanToDestinationNotSet;
                    break;
                case "printerMispick":
                    status = PrinterStatus.printerMispick;
                    break;
                case "installFuser":
                    status = PrinterStatus.installFuser;
                    break;
                case "replacePickRoller":
                    status = PrinterStatus.replacePickRoller;
                    break;
                default:
                    status = PrinterStatus.unknown;
                    break;
            }
            return status;
        }

        /// <summary>
        /// Returns the severity enum value corresponding to severity string
        /// </summary>
        /// <param name="severity"></param>
        /// <returns></returns>
        internal static StatusSeverity PsdrGetPrinterStatusSeverityEnum(string severity)
        {
            StatusSeverity status = StatusSeverity.unknown;
            // Only the four exact capitalised names are recognised. "info", "ERROR" or null give
            // unknown.
            switch (severity)
            {
                case "Info":
                    status = StatusSeverity.Info;
                    break;
                case "Warning":
                    status = StatusSeverity.Warning;
                    break;
                case "StrictWarning":
                    status = StatusSeverity.StrictWarning;
                    break;
                case "Error":
                    status = StatusSeverity.Error;
                    break;
                default:
                    status = StatusSeverity.unknown;
                    break;
            }
            return status;
        }

        /// <summary>
        /// IsStatusCategory In AlertID.
        /// </summary>
        /// <param name="statusCategoryValue"></param>
        /// <param name="printerStatusTable"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        internal static bool IsStatusCategoryInAlertID(string statusCategoryValue, Dictionary<string, string> printerStatusTable, out int index)
        {
            bool returnValue = false;
            index = 0;
            // i is the next expected alert number. It grows only when the key
            // "ProductStatusAlertID" + i is met, so the numbered IDs must appear in the table's
            // enumeration order. Other keys are skipped.
            int i = 1;

            foreach (var entry in printerStatusTable)
            {
                // For example, with ID1 = "a" and ID2 = "b", looking for "b" fails at ID1 and
                // moves i to 2, then matches ID2 and sets index to 2. When nothing matches, index
                // stays 0.
                if (entry.Key == "ProductStatusAlertID" + i)
                {
                    if (statusCategoryValue == entry.Value)
                    {
                        index = i;
                        // A match requires "Severity" + i and "AlertPriority" + i to exist; if
                        // either is missing, the indexer throws KeyNotFoundException to the
                        // caller.
                        var severityValue = printerStatusTable["Severity" + i];
                        var priority = printerStatusTable["AlertPriority" + i];
                        returnValue = true;
                        break;
                    }
                    i++;
                }
            }
            return returnValue;
        }

        internal static bool ValidateIPAddress(string ipAddress)
        {
            LoggerUtil.LogEntry();
            bool isValid = false;

            if (!String.IsNullOrWhiteSpace(ipAddress))
            {
                ipAddress = ipAddress.Trim();
                System.Net.IPAddress tempIPAddress = System.Net.IPAddress.None;
                string[] quadparts = ipAddress.Split('.');
                // IPAddress.TryParse also accepts short forms such as "1.2" or a bare number.
                // Requiring four dot-separated parts, or a colon for IPv6, rejects those before
                // parsing.
                if ((4 == quadparts.Length) || ipAddress.Contains(":"))
                {
                    // The parsed address is not used; only the success flag is returned. Input is
                    // trimmed first, so surrounding spaces do not make it invalid.
                    isValid = System.Net.IPAddress.TryParse(ipAddress, out tempIPAddress);
                }
            }

            LoggerUtil.LogExit($"result={isValid}");
            return isValid;
        }
    }
}
