using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvevo.CDMDataEventHandler;
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json.Linq;
using Stubs.Network;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// Finding the stand-in PC's printers, asking whether a printer speaks LEDM, and the printer's
    /// own details in the telemetry events.
    /// </summary>
    [Collection("stand-ins")]
    public class PrinterDiscoveryTests
    {
        private readonly StandIns standIns;
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh doctor.
        /// </summary>
        private readonly Ixvevo.PrintScanDoctor.PrintScanDoctor doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();

        public PrinterDiscoveryTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Reset();
        }

        [Fact]
        public void CheckDeviceSupportsLedm_ByAddress_AsksTheServiceAboutThePrinter()
        {
            Assert.Equal(DeviceLedmSupport.LEDM, doctor.CheckDeviceSupportsLedm("127.0.0.2"));
            // 127.0.0.4 answers, but serves no LEDM discovery tree.
            Assert.Equal(DeviceLedmSupport.NONLEDM, doctor.CheckDeviceSupportsLedm("127.0.0.4"));
            // When nothing answers, the result is UnKnown, not NONLEDM.
            Assert.Equal(DeviceLedmSupport.UnKnown, doctor.CheckDeviceSupportsLedm("127.0.0.9"));
        }

        [Fact]
        public void CheckDeviceSupportsLedm_ByUsbProductId_AsksThePrinterOverUsb()
        {
            // 7447 is the USB printer's product id. No USB printer has 1234.
            Assert.Equal(DeviceLedmSupport.LEDM, doctor.CheckDeviceSupportsLedm(7447u));
            Assert.Equal(DeviceLedmSupport.UnKnown, doctor.CheckDeviceSupportsLedm(1234u));
            // Turning ledm off for the USB printer flips the answer, so it must come from the
            // printer on each call.
            standIns.EditNetwork(network => network["printers"].Single(printer => printer["usbPort"] != null)["ledm"] = false);
            Assert.Equal(DeviceLedmSupport.NONLEDM, doctor.CheckDeviceSupportsLedm(7447u));
        }

        [Fact]
        public void DiscoverOnlinePrinters_FindsTheUsbAndWsdPrintersAndTheWiFiDirectModels()
        {
            NetworkPrinter usbPrinter = standIns.Printers.Single(printer => printer.UsbPort > 0);
            NetworkPrinter wsdPrinter = standIns.Printers.Single(printer => printer.Address == "127.0.0.2");

            PsdrDeviceDetectionResponse response = doctor.DiscoverOnlinePrinters();

            // Entries are checked by index, so the order counts: the USB printer first, then the
            // WSD printer.
            Assert.Equal(4, response.DetectedDeviceList.Count);
            HPDevice usb = response.DetectedDeviceList[0];
            Assert.Equal((DeviceConnection.Usb, usbPrinter.Model, usbPrinter.SerialNumber, usbPrinter.ProductNumber, 7447u),
                (usb.Connection, usb.ModelName, usb.SerialNumber, usb.ProductNumber, usb.ProductId));
            HPDevice network = response.DetectedDeviceList[1];
            Assert.Equal((DeviceConnection.Network, wsdPrinter.Model, wsdPrinter.SerialNumber, wsdPrinter.ProductNumber),
                (network.Connection, network.ModelName, network.SerialNumber, network.ProductNumber));
            // UUId comes without the "urn:uuid:" prefix that EndpointId carries.
            Assert.Equal((wsdPrinter.Address, wsdPrinter.Address, wsdPrinter.HostName, wsdPrinter.EndpointId),
                (network.IpAddress, network.Ipv4Address, network.HostName, "urn:uuid:" + network.UUId));
            Assert.Equal(new[] { "HP OfficeJet Pro 8020" }, response.PrinterModelNameList);

            // In the bracket form the host name inside the brackets may hold a '('.
            standIns.EditMachine(machine => machine["wsdPrinters"][0]["name"] = "HP OfficeJet Pro 9010 series [HPB1C202(9010)]");
            // The changed name is read by a fresh discovery.
            network = doctor.DiscoverOnlinePrinters().DetectedDeviceList[1];
            Assert.Equal((wsdPrinter.Model, "HPB1C202(9010)"), (network.ModelName, network.HostName));
        }

        [Fact]
        public void DiscoverOnlinePrinterMatchingSerialNumber_GivesThePrinterWhoseSerialContainsIt()
        {
            // A lower-case nine-character part matches "TH1C2D3E4F", so the match is by
            // containment and ignores case.
            PsdrDeviceMatchingSerialNumResponse response = doctor.DiscoverOnlinePrinterMatchingSerialNumber("th1c2d3e4");

            Assert.Equal((DeviceConnection.Usb, "TH1C2D3E4F", 7447u), (response.DetectedDevice.Connection, response.DetectedDevice.SerialNumber, response.DetectedDevice.ProductId));
            Assert.Equal(new[] { "HP OfficeJet Pro 8020" }, response.PrinterModelNameList);
        }

        [Fact]
        public void DiscoverOnlinePrinterMatchingSerialNumber_WithASerialShorterThanNine_GivesNoDeviceAndStartsNoDiscovery()
        {
            // With eight characters, nothing is found and PrinterModelNameList stays null.
            PsdrDeviceMatchingSerialNumResponse response = doctor.DiscoverOnlinePrinterMatchingSerialNumber("TH1C2D3E");

            Assert.Null(response.DetectedDevice);
            // A discovery would have listed the Wi-Fi Direct models.
            Assert.Null(response.PrinterModelNameList);
        }

        [Fact]
        public void TelemetryDeviceInfo_OfADiagnoseEvent_ComesFromThePrinter()
        {
            // The WSD port of the queue locates the Wi-Fi printer 127.0.0.3.
            standIns.EditMachine(machine => machine["registry"][@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:16a65700-007c-1000-bb49-3c2af4b1c202"] =
                new JObject { ["LocationInformation"] = new JObject { ["dataType"] = 1, ["valueData"] = "http://127.0.0.3:80/wsd/device#0" } });
            // All outbox lines are counted, not just driverInfo, since exactly one event of any
            // kind is expected.
            int events = File.Exists(CDMDataHandler.OutboxPath) ? File.ReadAllLines(CDMDataHandler.OutboxPath).Length : 0;
            // Initialize with true comes before RunMultipleTests so that the diagnose event
            // reaches the outbox.
            doctor.Initialize(true, "printer-jobs-tests");

            doctor.RunMultipleTests(new PsdrGroupTestRequest
            {
                Id = GroupTestId.Print,
                IdList = new List<TestId> { TestId.PrintSpooler },
                PrintQueueName = "HP OfficeJet Pro 9010 series",
                Type = RequestType.Diagnose
            });

            string[] lines = File.ReadAllLines(CDMDataHandler.OutboxPath);
            Assert.Equal(events + 1, lines.Length);
            JToken device = JObject.Parse(lines.Last())["deviceInfo"];
            PrinterAdapter wifi = standIns.Printers.Single(printer => printer.Address == "127.0.0.3").Adapters[1];
            Assert.Equal(("20240315", "connected", "wifi", wifi.Name, wifi.PortType, wifi.HostName), ((string)device["fwVersion"], (string)device["connectionState"],
                (string)device["printerConnectionType"], (string)device["networkInterfaceName"], (string)device["networkInterfaceType"], (string)device["printerHostname"]));
            Assert.Equal((wifi.Ssid, wifi.Bssid, wifi.Channel, wifi.Band, wifi.Signal), ((string)device["ssid"], (string)device["associatedBssid"],
                (int?)device["channel"], (string)device["band"], (int?)device["signalQualityStrength"]));
            // The enabled flags arrive as the strings "true", not as JSON booleans.
            Assert.Equal(("true", "true", "127.0.0.3", wifi.Ipv6[0]), ((string)device["ipv4Enabled"], (string)device["ipv6Enabled"], (string)device["ipv4Address"], (string)device["ipv6Address"]));
        }
    }
}
