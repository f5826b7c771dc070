/*
 * Holds the print subsystem's state as text, covering the spooler service, the device manager
 * nodes and the printer offline indicators. DiagnosticsData keeps an initial and a final instance,
 * and fills spoolerState from service state names.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    public class PrintSubSystem
    {
        public string printSubSystemState { get; set; }
        public string spoolerState { get; set; }
        public string spoolerServiceStartUpType { get; set; }
        public string devMgrPrintQueueNodeStatus { get; set; }
        public string devMgrPrinterNodeStatus { get; set; }
        public string printerState { get; set; }
        public string foundPortMismatch { get; set; }
        public string isPrinterStatusOffline { get; set; }
        public string isPrinterAttributeOffline { get; set; }

        /// <summary>
        /// All fields start as empty strings, so any state not filled by a diagnosis reads as
        /// empty.
        /// </summary>
        public PrintSubSystem()
        {
            printSubSystemState = string.Empty;
            spoolerState = string.Empty;
            foundPortMismatch = string.Empty;
            isPrinterStatusOffline = string.Empty;
            isPrinterAttributeOffline = string.Empty;
            printerState = string.Empty;
            devMgrPrinterNodeStatus = string.Empty;
            devMgrPrintQueueNodeStatus = string.Empty;
            spoolerServiceStartUpType = string.Empty;
        }
    }
}
