/*
 * Collects a snapshot of one print queue and of the print subsystem, and keeps each as an initial
 * and a final copy. The constructor that takes a queue name reads the queue's container
 * properties. It records the spooler state before and after calling EnsureSpoolerRunning, then
 * adds stored queue info. For non-roam queues it resolves the port, IP address and container id.
 * Finally it logs the values and shallow-copies the queue data into finalPrintQueueData. Any
 * failure is logged and caught rather than thrown, and only an RPC-server-unavailable error is
 * kept in diagnosticDataException. The subsystem and health-monitor objects are each created in
 * initial and final pairs.
 */
using System;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    internal class DiagnosticsData
    {
        /// <summary>
        /// Stays null unless the constructor catches an exception whose HResult, or whose
        /// AggregateException base exception's HResult, is E1722_RPCSERVERUNAVAILABLE; other
        /// failures leave it null.
        /// </summary>
        internal Exception diagnosticDataException { get; set; }
        internal PrintQueue PrintQueueData { get; set; }
        /// <summary>
        /// Starts as a separate shallow copy of PrintQueueData. All PrintQueue properties are
        /// strings, bools or ints, so assigning a property on one object does not change the other.
        /// </summary>
        internal PrintQueue finalPrintQueueData { get; set; }
        internal PrintSubSystem PrintSubSystem { get; set; }
        internal PrintSubSystem finalPrintSubSystem { get; set; }
        internal PrintHealthMonitorData PrintHealthMonitorData { get; set; }
        internal PrintHealthMonitorData finalPrintHealthMonitorData { get; set; }
        internal Device RealDeviceData { get; set; }

        internal void UpdateDeviceData(Device device)
        {
            RealDeviceData = device;
        }

        /// <summary>
        /// Needs PrintQueueData to be set, which the parameterless constructor does not do. Only
        /// the initial snapshot is updated; finalPrintQueueData keeps its old port and IP.
        /// </summary>
        internal void UpdatePortData(string portName)
        {
            PrintQueueData.PortName = portName;
            PrintQueueData.IpAddress = PortUtil.ReadPrinterPortIpAddress(portName);
        }

        /// <summary>
        /// Creates the subsystem and health-monitor pairs, but leaves both print-queue snapshots
        /// and RealDeviceData null.
        /// </summary>
        public DiagnosticsData()
        {
            PrintSubSystem = new Shared.PrintSubSystem();
            finalPrintSubSystem = new Shared.PrintSubSystem();
            PrintHealthMonitorData = new Shared.PrintHealthMonitorData();
            finalPrintHealthMonitorData = new Shared.PrintHealthMonitorData();
            diagnosticDataException = null;
        }

        internal DiagnosticsData(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // Created before the try block so the final snapshot is a non-null empty PrintQueue
            // even if the lookup returns null or throws.
            finalPrintQueueData = new PrintQueue();

            try
            {
                PrintSubSystem = new Shared.PrintSubSystem();
                finalPrintSubSystem = new Shared.PrintSubSystem();
                PrintHealthMonitorData = new Shared.PrintHealthMonitorData();
                finalPrintHealthMonitorData = new Shared.PrintHealthMonitorData();

                PrintQueueData = CommonUtil.GetDeviceContainerProperties(printQueueName);
                // When no container properties are found, nothing else is gathered and every
                // snapshot keeps its empty defaults.
                if (PrintQueueData != null)
                {
                    ulong spoolerStateBefore = 0;

                    // spoolerStateBefore receives the state from before the call, and the final
                    // state is read afterwards, so comparing the pair shows whether the spooler's
                    // state changed.
                    ServiceUtil.EnsureSpoolerRunning(out spoolerStateBefore);
                    PrintSubSystem.spoolerState = WinServiceState.GetServiceStateName(spoolerStateBefore);
                    finalPrintSubSystem.spoolerState = WinServiceState.GetServiceStateName(ServiceUtil.GetServiceStatus("Spooler"));

                    PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(printQueueName);                    
                    PrintQueueData.IsRoamQueue = printQueueInfo.isRoamQueue;
                    PrintQueueData.RoamQueuePortName = printQueueInfo.roamQueuePortName;
                    PrintQueueData.PrinterOfflineFixPortName = printQueueInfo.printerOfflineFixPortName;
                    try
                    {
                        // The stored text is split on '#', with the count taken from the first
                        // segment. "3#x" gives count 3 and time "x", while "3" sets the count and
                        // then the missing second segment throws, which leaves the time empty.
                        // Parse or split failures are swallowed.
                        PrintQueueData.diagonoseAndFixSuccessCount = Int32.Parse(printQueueInfo.diagonoseAndFixSuccessInfo.Split('#')[0]);
                        PrintQueueData.diagonoseAndFixSuccessLastUpdateTime = printQueueInfo.diagonoseAndFixSuccessInfo.Split('#')[1];
                    }
                    catch (Exception)
                    {

                    }
                    // The IP lookup runs only when an offline-fix port name exists, and a failed
                    // lookup leaves the empty default.
                    if (!string.IsNullOrWhiteSpace(PrintQueueData.PrinterOfflineFixPortName))
                    {
                        try
                        {
                            PrintQueueData.PrinterOfflineFixPortIPAddress = PortUtil.ReadTcpIpPortIpAddress(PrintQueueData.PrinterOfflineFixPortName);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // Roam queues skip all port and container resolution and get the fixed
                    // ModelName "RoamQueue".
                    if (!(PrintQueueData.IsRoamQueue))
                    {
                        PrintQueueData.QueueCreationTimePortName = PortUtil.GetPortNameFromPnpDeviceInstanceId(printQueueName);
                        // Reads the IP of the port name returned by GetDeviceContainerProperties,
                        // not of the creation-time port.
                        PrintQueueData.IpAddress = PortUtil.ReadPrinterPortIpAddress(PrintQueueData.PortName);

                        // A creation-time port starting with "WSD-" has its container id replaced
                        // by that WSD port's container id. Otherwise a non-blank offline-fix port
                        // name supplies it.
                        if(!string.IsNullOrWhiteSpace(PrintQueueData.QueueCreationTimePortName) && PrintQueueData.QueueCreationTimePortName.StartsWith("WSD-"))
                        {
                            //WSD ports grouped leaf nodes, need to get its port container id
                            string stFoundPortContainerId = PortUtil.GetWsdPortContainerId(PrintQueueData.QueueCreationTimePortName);
                            LoggerUtil.LogInfo("Found more exact container Current ID [" + PrintQueueData.QueueContainerId + "] New ID [" + stFoundPortContainerId + "]");
                            PrintQueueData.QueueContainerId = stFoundPortContainerId;
                        }
                        else
                        {
                            //Replace Container Id with container id value stored in Printer Health Monitor Offline Fix - Port                        
                            if (!string.IsNullOrWhiteSpace(printQueueInfo.printerOfflineFixPortName))
                            {
                                try
                                {
                                    // Takes the second '_' segment, so "a_b_c" gives "b". A name
                                    // with no '_' throws IndexOutOfRange, and then the whole name
                                    // is used.
                                    PrintQueueData.QueueContainerId = printQueueInfo.printerOfflineFixPortName.Split('_')[1];
                                }
                                catch (Exception)
                                {
                                    PrintQueueData.QueueContainerId = printQueueInfo.printerOfflineFixPortName;
                                }
                            }
                        }
                        // Both reads use the container id as finally chosen above. The call with
                        // true fills ModelName, and the one without fills the friendly name.
                        PrintQueueData.ContainerIdFriendlyName = PortUtil.ReadContainerIdFriendlyName(PrintQueueData.QueueContainerId);
                        PrintQueueData.ModelName = PortUtil.ReadContainerIdFriendlyName(PrintQueueData.QueueContainerId, true);
                    }
                    else
                    {
                        PrintQueueData.ModelName = "RoamQueue";
                    }
                    
                    // Runs for roam and non-roam queues alike, using the DxpModelName from the
                    // container properties.
                    PrintQueueData.DxpModelNumber = CommonUtil.ExtractModelNumber(PrintQueueData.DxpModelName);
                    PrintQueueData.HardwareId = CommonUtil.GetHardwareId(printQueueName);

                    String details = "\r\nDiagnostics Data (Initial Values):\r\n" +
                    "\t=====> QueueName = " + PrintQueueData.QueueName + "\r\n" +
                    "\t=====> ModelName = " + PrintQueueData.ModelName + "\r\n" +
                    "\t=====> ContainerIdFriendlyName = " + PrintQueueData.ContainerIdFriendlyName + "\r\n" +
                    "\t=====> DxpModelName = " + PrintQueueData.DxpModelName + "\r\n" +
                    "\t=====> CurrentPortName = " + PrintQueueData.PortName + "\r\n" +
                    "\t=====> CurrentPortIPAddress = " + PrintQueueData.IpAddress + "\r\n" +
                    "\t=====> QueueCreationTimePortName = " + PrintQueueData.QueueCreationTimePortName + "\r\n" +
                    "\t=====> PrinterOfflineFixPortName = " + PrintQueueData.PrinterOfflineFixPortName + "\r\n" +
                    "\t=====> PrinterOfflineFixPortIpAddress = " + PrintQueueData.PrinterOfflineFixPortIPAddress + "\r\n" +
                    "\t=====> DriverName = " + PrintQueueData.DriverName + "\r\n" +
                    string.Format("\t=====> IsRoamQueue = {0}\r\n", PrintQueueData.IsRoamQueue) +
                    "\t=====> RoamQueuePortName = " + PrintQueueData.RoamQueuePortName + "\r\n" +
                    "\t=====> QueueContainerId = " + PrintQueueData.QueueContainerId + "\r\n" +
                    "\t=====> QueueInstanceId = " + PrintQueueData.QueueInstanceId + "\r\n" + 
                    string.Format("\t=====> DiagonoseAndFixSuccessCount = {0}\r\n", PrintQueueData.diagonoseAndFixSuccessCount)+
                    "\t=====> diagonoseAndFixSuccessLastUpdateTime = "+ PrintQueueData.diagonoseAndFixSuccessLastUpdateTime + "\r\n";
                    // The copy is taken after every initial value is filled, so both snapshots
                    // start identical.
                    finalPrintQueueData = PrintQueueData.ShallowCopy();

                    LoggerUtil.LogMultiLineInfo(details);
                }
            }
            catch (Exception ex)
            {
                // Only this error is recorded for callers; AggregateException is unwrapped through
                // GetBaseException.
                if (ex.HResult == HRException.E1722_RPCSERVERUNAVAILABLE || (ex is AggregateException && ex.GetBaseException().HResult == HRException.E1722_RPCSERVERUNAVAILABLE))
                {
                    diagnosticDataException = ex;
                }
                // Partly filled data is still copied, so the final snapshot reflects whatever was
                // gathered before the failure.
                if (PrintQueueData != null)
                {
                    finalPrintQueueData = PrintQueueData.ShallowCopy();
                }
                LoggerUtil.LogException(ex);
            }

            // Reached on both success and failure because every exception is caught above.
            LoggerUtil.LogExit();
        }
    }
}
