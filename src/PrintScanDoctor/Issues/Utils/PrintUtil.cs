using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// This is a wrapper class for accessing all print spooler related API of PSDR SDK by using Device Configuration Manager Bridge Client SDK.
    /// This class have some abstraction wrapper for invoking print spooler related API of PSDR SDK due to NTO's Invoke API is blocking API.
    /// </summary>
    internal static class PrintUtil
    {
        /// <summary>
        /// Applies the specified print command to the specified print queue.
        /// </summary>
        /// <param name="printQueueName">The name of the print queue.</param>
        /// <param name="command">The print command to apply.</param>
        /// <returns>Returns True if successful, False otherwise.</returns>
        public static bool SetPrinterInfo(string printQueueName, PrintCommands command)
        {
            LoggerUtil.LogEntry($"printQueueName={printQueueName}, command={command}");

            var operationResult = false;

            #region ExeTask

            // Task.Run starts the async call on a thread-pool thread, outside the caller's
            // synchronization context, so blocking on it with Wait does not need the caller's
            // thread to finish. Every wrapper in this class uses the same pattern.
            Task<bool> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.SetPrinterInfoAsync(printQueueName, command);
            });

            // Wait blocks the caller until the SDK call finishes. Any exception from the call is
            // rethrown here wrapped in an AggregateException and is not caught in this method.
            invokeNtoResultTask.Wait();

            // The task has already completed at this point, so Result returns at once instead of
            // blocking.
            operationResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"result={operationResult}");

            return operationResult;
        }

        /// <summary>
        /// This function creates a TCP/IP port to the well-known TCP/IP printer port monitor.
        /// </summary>
        /// <param name="portName">The port name.</param>
        /// <param name="ipAddress">The address of the network printer</param>
        /// <returns>if the function succeeds, the return value is true.  If the function fails, the return value is false.</returns>
        public static bool CreateTcpIpPort(string portName, string ipAddress)
        {
            LoggerUtil.LogEntry("portName=" + portName + ", ipAddress=" + ipAddress);

            bool operationResult = false;

            #region ExeTask

            Task<bool> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.CreateTcpIpPortAsync(portName, ipAddress);
            });

            invokeNtoResultTask.Wait();

            operationResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"result={operationResult}");
            
            return operationResult;
        }

        /// <summary>
        /// get printer info
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <returns>
        /// {
        ///     "jobs": x,
        ///     "portName": "USB00"/"192.168.0.1"
        /// }
        /// </returns>
        public static JObject GetPrinterInfo(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            JObject printerInfo = null;

            #region ExeTask

            Task<JObject> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.GetPrinterInfoAsync(printQueueName);
            });

            invokeNtoResultTask.Wait();

            printerInfo = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"printerInfo={printerInfo}");

            return printerInfo;
        }

        /// <summary>
        /// get printer info
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <returns>The print queue information.</returns>
        internal static PrintQueueInfo GetPrintQueueInfo(string printQueueName)
        {
            // Starts from a fresh object, so callers always get a non-null result, even when the
            // lookup fails.
            var printQueueInfo = new PrintQueueInfo();

            // Fields are filled in order. If one read throws, the catch keeps the fields set so
            // far and leaves the rest at their defaults.
            try
            {
                JObject printerInfo = GetPrinterInfo(printQueueName);

                printQueueInfo.PrinterName = printerInfo.Value<string>("printerName");
                printQueueInfo.portName = printerInfo.Value<string>("portName");
                printQueueInfo.driverName = printerInfo.Value<string>("driverName");
                printQueueInfo.jobsCount = printerInfo.Value<int>("jobs");
                printQueueInfo.status = printerInfo.Value<int>("status");
                printQueueInfo.attributes = printerInfo.Value<int>("attributes");
                printQueueInfo.isRoamQueue = printerInfo.Value<bool>("isRoamQueue");
                // If "roamQueuePortName" is missing or null, Replace throws. The catch below
                // handles it, and the remaining fields keep their defaults. Replace removes every
                // '#', not just the first.
                printQueueInfo.roamQueuePortName = printerInfo.Value<string>("roamQueuePortName").Replace("#", "");
                printQueueInfo.printerOfflineFixPortName = printerInfo.Value<string>("printerOfflineFixPortName").Replace("#", "");
                printQueueInfo.diagonoseAndFixSuccessInfo = printerInfo.Value<string>("diagonoseAndFixSuccessInfo");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            return printQueueInfo;
        }

        /// <summary>
        /// Determines whether roam queue.
        /// </summary>
        /// <param name="printQueueName">Name of the print queue.</param>
        /// <param name="portName">Name of the port.</param>
        /// <returns>
        ///   <c>true</c> if specified print queue name is roam queue; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRoamQueue(string printQueueName, out string portName)
        {
            LoggerUtil.LogEntry("printQueueName =" + printQueueName);

            bool isRoamQueue = false;
            portName = "";

            // Standard OS queues skip the SDK query entirely. They report false with an empty port
            // name.
            if (!PrintQueueHelper.IsStandardOSPrintQueue(printQueueName))
            {
                JObject printerInfo = GetPrinterInfo(printQueueName);
                // GetPrinterInfo may return null. Reading from it here is not guarded, so a null
                // result throws to the caller.
                isRoamQueue = printerInfo.Value<bool>("isRoamQueue");
                portName = printerInfo.Value<string>("roamQueuePortName");
            }

            LoggerUtil.LogExit($"isRoamQueue={isRoamQueue}, portName={portName}");

            return isRoamQueue;
        }

        /// <summary>
        /// Clear print job by set print queue.
        /// </summary>
        /// <param name="printQueueName">The name of the print queue.</param>
        /// <returns></returns>
        public static bool ClearPrintJobs(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // All three state wrappers (clear, online, resume) route through SetPrinterInfo and
            // differ only in the command value.
            bool result = SetPrinterInfo(printQueueName, PrintCommands.ClearPrintJobs);

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Set printer State Online.
        /// </summary>
        /// <param name="printQueueName">The name of the print queue.</param>
        /// <returns></returns>
        public static bool SetPrinterStateOnline(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            bool result = SetPrinterInfo(printQueueName, PrintCommands.SetPrinterOnline);

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Resume printer info.
        /// </summary>
        /// <param name="printQueueName">The name of the print queue.</param>
        /// <returns></returns>
        public static bool SetPrinterStateResume(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            bool result = SetPrinterInfo(printQueueName, PrintCommands.ResumePrinter);

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// This function sets port for a specified print queue.
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <param name="portName"></param>
        /// <returns>Returns work result</returns>
        public static bool SetPrinterPort(string printQueueName, string portName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName + ", portName=" + portName);

            bool operationResult = false;

            #region ExeTask

            Task<bool> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.SetPrinterPortAsync(printQueueName, portName);
            });

            invokeNtoResultTask.Wait();

            operationResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"result={operationResult}");

            return operationResult;
        }

        public static bool SetPrinterDiagonoseAndFixSuccessInfo(string printQueueName, int diagonoseAndFixSuccessCount)
        {
            // The char overload is used, so the entry line carries no arguments. The arguments are
            // logged separately below.
            LoggerUtil.LogEntry(' ');
            
            bool operationResult = false;
            // The stored value is the count, then '#', then the local date as day/month/year. For
            // example, a count of 3 gives "3#" followed by the date. The '/' in a custom format
            // string is the current culture's date separator, so the separator can vary with the
            // machine's culture.
            string diagonoseAndFixSuccessInfo = diagonoseAndFixSuccessCount + "#" + DateTime.Now.ToString("dd/MM/yyyy");
            LoggerUtil.LogInfo("printQueueName=" + printQueueName + ", diagonoseAndFixSuccessInfo=" + diagonoseAndFixSuccessInfo);
            #region ExeTask

            Task<bool> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.SetPrinterDiagonoseAndFixSuccessInfoAsync(printQueueName, diagonoseAndFixSuccessInfo);
            });

            invokeNtoResultTask.Wait();

            operationResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"result={operationResult}");

            return operationResult;
        }

        /// <summary>
        /// Gets the printer ports list.
        /// </summary>
        /// <returns>
        /// An array of objects with the properties portName and portDescription.
        /// </returns>
        public static JArray GetPrinterPortsList()
        {
            LoggerUtil.LogEntry(' ');

            JArray portsArray = null;

            #region ExeTask

            Task<JArray> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.GetPrinterPortsListAsync();
            });

            invokeNtoResultTask.Wait();

            portsArray = invokeNtoResultTask.Result;

            #endregion ExeTask

            // The null-conditional operator logs an empty count when the SDK returns no array.
            LoggerUtil.LogExit($"portsArrayCount={portsArray?.Count}");

            return portsArray;
        }

        /// <summary>
        /// Gets the WSD printer ports list.
        /// </summary>
        /// <returns>
        /// The names of the WSD ports.
        /// </returns>
        public static List<string> GetWsdPrinterPortsList()
        {
            LoggerUtil.LogEntry(' ');

            List<string> wsdPortList = null;

            JArray portsArray = GetPrinterPortsList();

            // A null array from the SDK ends up as a null list, not an empty one.
            if (portsArray != null)
            {
                foreach (JToken port in portsArray)
                {
                    // If an entry has no "portName", ToUpper throws on null. This method has no
                    // catch, so the exception reaches the caller.
                    string portName = port.Value<string>("portName");
                    // Upper-casing before the prefix test makes the "WSD-" match case-insensitive.
                    if (portName.ToUpper().StartsWith("WSD-"))
                    {
                        // The list is created only on the first match. With no WSD ports the
                        // method returns null, so callers must test for null rather than for an
                        // empty list.
                        if (wsdPortList == null)
                            wsdPortList = new List<string>();

                        wsdPortList.Add(portName);
                    }
                }
            }

            LoggerUtil.LogExit($"wsdPortListCount={wsdPortList?.Count}");

            return wsdPortList;
        }

        /// <summary>
        /// Gets the tcp ip printer ports list.
        /// </summary>
        /// <returns>
        /// The names of the TCP/IP ports.
        /// </returns>
        public static List<string> GetTcpIpPrinterPortsList()
        {
            LoggerUtil.LogEntry(' ');

            List<string> tcpIpPortList = null;

            try
            {
                JArray portsArray = GetPrinterPortsList();

                if (portsArray != null)
                {
                    foreach (JToken port in portsArray)
                    {
                        // The null-conditional operator only guards a null token. A token that
                        // lacks "portName" adds a null name to the list.
                        string portName = port?.Value<string>("portName");
                        // Comparing with true turns a null result into false. A missing
                        // "portDescription" makes ToUpper throw; the catch then returns whatever
                        // was collected before that entry.
                        if (port?.Value<string>("portDescription").ToUpper().Contains("TCP/IP") == true)
                        {
                            // This is created lazily, like the WSD list. No TCP/IP ports yields
                            // null, not an empty list.
                            if (tcpIpPortList == null)
                                tcpIpPortList = new List<string>();

                            tcpIpPortList.Add(portName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure the partly built list is still returned. It may hold only the
                // ports found before the bad entry.
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit($"tcpIpPortListCount={tcpIpPortList?.Count}");

            return tcpIpPortList;
        }

        /// <summary>
        /// Creates the print queue.
        /// </summary>
        /// <param name="printQueue">Name of the print queue.</param>
        /// <param name="port">Name of the port.</param>
        /// <param name="driverName">Name of the driver.</param>
        /// <returns>Returns work result</returns>
        public static bool CreatePrintQueue(string printQueue, string port, string driverName)
        {
            LoggerUtil.LogEntry(printQueue + ", " + port + ", " + driverName);

            bool operationResult = false;

            #region ExeTask

            Task<bool> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.AddPrinterAsync(printQueue, port, driverName);
            });

            invokeNtoResultTask.Wait();

            operationResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"result={operationResult}");

            return operationResult;
        }

        /// <summary>
        /// Checks whether port exists.
        /// </summary>
        /// <param name="inPort">The in port.</param>
        /// <returns>True if port already existed; otherwise returns False.</returns>
        public static bool CheckPortExists(string inPort)
        {
            LoggerUtil.LogEntry(inPort ?? "");

            bool isPortExist = false;

            // Null or empty input returns false without querying the SDK. This early return also
            // skips the exit log.
            if (string.IsNullOrEmpty(inPort))
            {
                return isPortExist;
            }

            try
            {
                JArray portsArray = GetPrinterPortsList();

                if (portsArray != null)
                {
                    foreach (JToken port in portsArray)
                    {
                        // The match ignores case and is ordinal, so it is not affected by culture.
                        // The loop stops at the first hit. A port entry with no "portName" throws,
                        // and the catch below reports false.
                        if (port.Value<string>("portName").Equals(inPort, StringComparison.OrdinalIgnoreCase))
                        {
                            isPortExist = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing ports is reported as "port does not exist", so callers
                // cannot tell an error apart from absence.
                isPortExist = false;
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit($"isPortExist={isPortExist}");

            return isPortExist;
        }

        /// <summary>
        /// This function creates a new local port for one language monitor.
        /// </summary>
        /// <param name="portName">The port name.</param>
        /// <returns>if the function succeeds, the return value is true. If the function fails, the return value is false.</returns>
        public static bool CreateLocalPort(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            bool operationResult = false;

            #region ExeTask

            Task<bool> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.AddLocalPortAsync(portName);
            });

            invokeNtoResultTask.Wait();

            operationResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"result={operationResult}");
            
            return operationResult;
        }

        /// <summary>
        /// This function sets the printer that a computer uses as the default printer.
        /// </summary>
        /// <param name="printQueueName">Name of the print queue.</param>
        /// <returns>if the function succeeds, the return value is true.  If the function fails, the return value is false.</returns>
        public static bool SetDefaultPrinter(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            bool operationResult = false;

            #region ExeTask

            Task<bool> invokeNtoResultTask = Task.Run(async () =>
                {
                    return await PsdrHelper.SetDefaultPrinterAsync(printQueueName);
                });

            invokeNtoResultTask.Wait();

            operationResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"result={operationResult}");

            return operationResult;
        }

        /// <summary>
        /// Executes the run command function. Example: rundll32 printui.dll,... or start exe.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="parameters">The parameters.</param>
        public static string ExecuteRunCommandFunction(string functionName, string parameters)
        {
            LoggerUtil.LogEntry(' ');

            string executeResult = "";

            #region ExeTask

            Task<string> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.ExecuteRunCommandFunctionAsync(functionName, parameters);
            });

            invokeNtoResultTask.Wait();

            executeResult = invokeNtoResultTask.Result;

            #endregion ExeTask

            // The returned string is logged in full, so long command output also ends up in the
            // log.
            LoggerUtil.LogExit("result=" + executeResult);

            return executeResult;
        }

        /// <summary>
        /// Deletes the print queue.
        /// </summary>
        /// <param name="printQueueName">Name of the print queue.</param>
        /// <returns>Returns true if the print queue was deleted. Otherwise, return false.</returns>
        public static bool DeletePrinter(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // This uses the same blocking pattern as the other wrappers, without the region
            // markers. An exception from the SDK surfaces here as an AggregateException.
            Task<bool> invokeNtoResultTask = Task.Run(async () =>
                {
                    return await PsdrHelper.DeletePrinterAsync(printQueueName);
                });

            invokeNtoResultTask.Wait();

            bool operationResult = invokeNtoResultTask.Result;

            LoggerUtil.LogExit($"result={operationResult}");

            return operationResult;
        }



        /// <summary>
        /// Installs the dxp for smart driver.
        /// </summary>
        /// <param name="metadataSourcePath">The metadata source path.</param>
        /// <returns></returns>
        public static bool InstallDXPForSmartDriver(string metadataSourcePath)
        {
            LoggerUtil.LogEntry("metadataSourcePath=" + metadataSourcePath);

            Task<bool> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.InstallDXPForSmartDriverAsync(metadataSourcePath);
            });

            invokeNtoResultTask.Wait();

            bool operationResult = invokeNtoResultTask.Result;

            LoggerUtil.LogExit($"result={operationResult}");

            return operationResult;
        }


        /// <summary>
        /// Gets the printer driver information.
        /// </summary>
        /// <param name="printQueueName">Name of the print queue.</param>
        /// <returns>Returns driver info</returns>
        public static JObject GetPrinterDriverInfo(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            JObject driverInfo = null;

            #region ExeTask

            Task<JObject> invokeNtoResultTask = Task.Run(async () =>
            {
                return await PsdrHelper.GetPrinterDriverInfoAsync(printQueueName);
            });

            invokeNtoResultTask.Wait();

            driverInfo = invokeNtoResultTask.Result;

            #endregion ExeTask

            LoggerUtil.LogExit($"driverInfo={driverInfo}");

            return driverInfo;
        }

        /// <summary>
        /// Gets the printer driver version.
        /// </summary>
        /// <param name="printQueueName">Name of the print queue.</param>
        /// <returns></returns>
        public static string GetPrinterDriverVersion(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            string driverVersion = string.Empty;

            // The driver info is not null-checked. A null from GetPrinterDriverInfo throws a
            // NullReferenceException to the caller, and the exit log is never written.
            driverVersion = GetPrinterDriverInfo(printQueueName).Value<string>("driverVersion");

            LoggerUtil.LogExit("driverVersion=" + driverVersion);

            return driverVersion;
        }

        /// <summary>
        /// Gets the printer driver inf path.
        /// </summary>
        /// <param name="printQueueName">Name of the print queue.</param>
        /// <returns></returns>
        public static string GetPrinterDriverInfPath(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            string driverInfFilePath = string.Empty;

            // Not null-checked, as in GetPrinterDriverVersion. A null driver info throws to the
            // caller.
            driverInfFilePath = GetPrinterDriverInfo(printQueueName).Value<string>("infPath");

            LoggerUtil.LogExit(' ');

            return driverInfFilePath;
        }
    }
}
