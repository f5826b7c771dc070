/*
 * Collects details about the print queues installed on the system and handles the roaming queue.
 * GetSystemPrintQueueList walks the PnP queue list, can skip standard OS queues through
 * IsStandardOSPrintQueue, adds hardware IDs, port and roam data to each queue, corrects its
 * container ID, and builds both the result list and one multi-line log. IsRoamQueueInstalled scans
 * the same PnP list for the first HP roam queue, and DeleteRoamQueue uses that result to pick the
 * queue to delete. Most failures are logged or swallowed rather than thrown, so callers get null,
 * false or partial data instead of exceptions.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class PrintQueueHelper
    {
        /// <summary>
        /// Matches by substring, not equality: "Fax - Office" or "Send To OneNote" both count as
        /// standard. Null, empty or whitespace-only names return false.
        /// </summary>
        internal static bool IsStandardOSPrintQueue(string printQueueName)
        {
            bool IsStandardOSPrintQueue = false;
            if (string.IsNullOrWhiteSpace(printQueueName))
            {
                return IsStandardOSPrintQueue;
            }
            try
            {
                List<string> stdOSQueueLst = new List<string>();
                stdOSQueueLst.Add("microsoft xps document writer");
                stdOSQueueLst.Add("microsoft print to pdf");
                stdOSQueueLst.Add("fax");
                stdOSQueueLst.Add("onenote");
                stdOSQueueLst.Add("hpsecureprint");

                foreach (string str in stdOSQueueLst)
                {
                    // The list entries are already lower case, so lowering the name makes the
                    // match ignore case.
                    if (printQueueName.ToLower().Contains(str))
                    {
                        LoggerUtil.LogInfo("Standard OS Print queue found!!!!");
                        IsStandardOSPrintQueue = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return IsStandardOSPrintQueue;
        }

        /// <summary>
        /// Returns null when CommonUtil.GetInstalledPrintQueues throws; the exception is logged.
        /// </summary>
        internal static List<string> GetInstalledPrintQueues()
        {
            List<string> queueList = null;
            try
            {
                queueList = CommonUtil.GetInstalledPrintQueues();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return queueList;
        }

        /// <summary>
        /// Returns null when elevation can't be ensured or when fetching the PnP list throws before
        /// the result list exists. After that, an exception outside the inner try ends the loop and
        /// returns only the queues added so far.
        /// </summary>
        internal static List<SystemPrintQueue> GetSystemPrintQueueList(bool IncludeStandaradOSPrintQueues = true)
        {
            LoggerUtil.LogEntry();
            List<PrintQueue> printQueueList = null;
            string printQueueInfoCollectorLog = "";
            // i counts only the queues that get added, numbering the log entries from 1.
            int i = 0; List<SystemPrintQueue> sysPrintQueueList = null;
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return sysPrintQueueList;
            }
            try
            {
                printQueueList = CommonUtil.PnPGetInstalledPrintQueuesList(); // use PnP API to get the list of installed print queues from the system
                sysPrintQueueList = new List<SystemPrintQueue>();
                foreach (PrintQueue printQueue in printQueueList)
                {
                    // With IncludeStandaradOSPrintQueues false, matching queues are skipped
                    // entirely and are not logged either.
                    if (IncludeStandaradOSPrintQueues || !IsStandardOSPrintQueue(printQueue.QueueName))
                    {
                        // Only DxpModelName from this result is used below.
                        PrintQueue DxpIHVData = CommonUtil.GetDeviceContainerProperties(printQueue.QueueName, printQueueList);
                        bool isRoamQueue = false;
                        string portNamePnPData = "";
                        string hardwareIDs = "";
                        string diagonoseAndFixSuccessInfo = "";
                        // Exceptions in this block are swallowed: values set before the failure
                        // are kept, the rest stay empty or false, and the queue is still added.
                        try
                        {
                            hardwareIDs = CommonUtil.GetHardwareId(printQueue.QueueName);
                            PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(printQueue.QueueName);
                            isRoamQueue = printQueueInfo.isRoamQueue;
                            string roamQueuePortName = printQueueInfo.roamQueuePortName;
                            diagonoseAndFixSuccessInfo = printQueueInfo.diagonoseAndFixSuccessInfo;
                            // Container ID correction applies only to non-roam queues; roam queues
                            // keep the ID reported by PnP.
                            if (!isRoamQueue)
                            {
                                portNamePnPData = PortUtil.GetPortNameFromPnpDeviceInstanceId(printQueue.QueueName);
                                // A PnP port name starting with "WSD" takes priority: the
                                // container ID that PortUtil returns for that port replaces the
                                // PnP one.
                                if (!string.IsNullOrWhiteSpace(portNamePnPData) && portNamePnPData.StartsWith("WSD"))
                                {
                                    string newContainerID = PortUtil.GetWsdPortContainerId(portNamePnPData);
                                    LoggerUtil.LogInfo("Found more exact container Current ID [" + printQueue.QueueContainerId + "] New ID [" + newContainerID + "]");
                                    printQueue.QueueContainerId = newContainerID;
                                }
                                else if (!string.IsNullOrWhiteSpace(printQueueInfo.printerOfflineFixPortName))
                                {
                                    try
                                    {
                                        // Takes the second underscore-separated piece:
                                        // "ABC_1234_X" gives "1234". A name with no underscore
                                        // throws on the index, and the whole name is used instead.
                                        printQueue.QueueContainerId = printQueueInfo.printerOfflineFixPortName.Split('_')[1];
                                    }
                                    catch (Exception)
                                    {
                                        printQueue.QueueContainerId = printQueueInfo.printerOfflineFixPortName;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // The container ID is lower-cased only in the result; a null container ID
                        // throws here and ends the listing through the outer catch.
                        sysPrintQueueList.Add(
                            new SystemPrintQueue()
                            {
                                Name = printQueue.QueueName,
                                DxpModelName = DxpIHVData.DxpModelName,
                                DriverName = printQueue.DriverName,
                                PortName = printQueue.PortName,
                                PortNamePnPData = portNamePnPData,
                                IsDefault = printQueue.IsDefault,
                                IsShared = printQueue.IsShared,
                                Manufacturer = printQueue.Manufacturer,
                                HardwareIDs = hardwareIDs,
                                CompatibleIDs = printQueue.CompatibleIds,
                                ContainerIDPnPData = printQueue.QueueContainerId.ToLower(),
                                IsRoamQueue = isRoamQueue,
                                DiagonoseAndFixSuccessInfo = diagonoseAndFixSuccessInfo
                            });

                        // The text builds up across all queues and is written once after the loop,
                        // even if an exception stopped it early; the logged container ID keeps its
                        // original case.
                        printQueueInfoCollectorLog += $"\r\n\t=====> Queue # {++i}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> QueueName = {printQueue.QueueName}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> DxpModelName = {DxpIHVData.DxpModelName}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> DriverName = {printQueue.DriverName}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> PortName = {printQueue.PortName}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> PortNamePnPData = {portNamePnPData}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> Manufacturer = {printQueue.Manufacturer}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> HardwareIDs = {hardwareIDs}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> CompatibleIDs = {printQueue.CompatibleIds}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> ContainerIDPnPData = {printQueue.QueueContainerId}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> IsRoamQueue = {isRoamQueue}\r\n";
                        printQueueInfoCollectorLog += $"\t=====> DiagonoseAndFixSuccessInfo = {diagonoseAndFixSuccessInfo}\r\n";
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogMultiLineInfo(printQueueInfoCollectorLog);
            LoggerUtil.LogExit();
            return sysPrintQueueList;
        }

        /// <summary>
        /// roamQueueName is set to empty first, so it has a value on every return, including the
        /// elevation failure. Only queues whose Manufacturer equals "HP" in any case are checked
        /// with PrintUtil.IsRoamQueue; the first match wins, and the port name it gives back is not
        /// used.
        /// </summary>
        internal static bool IsRoamQueueInstalled(out string roamQueueName)
        {
            LoggerUtil.LogEntry();
            roamQueueName = "";
            bool roamQueueInstalled = false;
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return false;
            }
            try
            {
                List<PrintQueue> printQueueList = CommonUtil.PnPGetInstalledPrintQueuesList(); // use PnP API to get the list of installed print queues from the system
                foreach (PrintQueue printQueue in printQueueList)
                {
                    string roamPortName;
                    if (printQueue.Manufacturer.ToUpper() == "HP" && PrintUtil.IsRoamQueue(printQueue.QueueName, out roamPortName))
                    {
                        roamQueueInstalled = true;
                        roamQueueName = printQueue.QueueName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"roamQueueInstalled = {roamQueueInstalled}, roamQueueName = {roamQueueName}");
            return roamQueueInstalled;
        }

        /// <summary>
        /// Returns true when no roam queue is found, including when elevation fails inside
        /// IsRoamQueueInstalled, so having nothing to delete counts as success; it returns false
        /// only when DeletePrinter reports failure or throws.
        /// </summary>
        public static bool DeleteRoamQueue()
        {
            LoggerUtil.LogEntry();
            bool roamQueueDeletedResult = true;
            string roamQueueName;
            if (IsRoamQueueInstalled(out roamQueueName) && !string.IsNullOrEmpty(roamQueueName))
            {
                try
                {
                    roamQueueDeletedResult = PrintUtil.DeletePrinter(roamQueueName);
                }
                catch (Exception ex)
                {
                    roamQueueDeletedResult = false;
                    LoggerUtil.LogException(ex);
                }
            }
            LoggerUtil.LogExit();
            return roamQueueDeletedResult;
        }

    }
}
