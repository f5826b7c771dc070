using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json.Linq;
using Stubs.Network;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The jobs that read a printer's LEDM pages or carry out its product actions, on a network
    /// printer (its address) and on the stand-in PC's USB printer (its product id).
    /// </summary>
    [Collection("stand-ins")]
    public class PrinterJobsTests
    {
        /// <summary>
        /// The product id of the stand-in PC's USB printer, in decimal.
        /// </summary>
        private const string UsbPid = "7447";
        /// <summary>
        /// Nothing answers at this address, so every read through it fails.
        /// </summary>
        private const string NoPrinter = "127.0.0.9";

        private readonly StandIns standIns;
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh doctor.
        /// </summary>
        private readonly Ixvevo.PrintScanDoctor.PrintScanDoctor doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();

        public PrinterJobsTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Reset();
        }

        /// <summary>
        /// A null address picks the USB printer (UsbPort above 0). Single throws unless exactly one
        /// printer matches.
        /// </summary>
        private NetworkPrinter Printer(string address)
        {
            return standIns.Printers.Single(printer => address == null ? printer.UsbPort > 0 : printer.Address == address);
        }

        /// <summary>
        /// Changes a field of the printer (null address: the USB printer) in the working copy of the network file.
        /// </summary>
        private void EditPrinter(string address, string field, JToken value)
        {
            // Uses the same null convention, but matches on usbPort being present in the JSON. The
            // edit lasts until the next Reset.
            standIns.EditNetwork(network => network["printers"].Single(printer => address == null ? printer["usbPort"] != null : (string)printer["address"] == address)[field] = value);
        }

        [Fact]
        public void GetDeviceStatus_GivesStatusAndAlertsWithSeverityAndPriority_NetworkAndUsb()
        {
            PsdrRetrievePrinterStatusResponse network = doctor.GetDeviceStatus("127.0.0.3");
            // The USB printer is addressed by its product id as a decimal string, through the same
            // overload that takes an address.
            PsdrRetrievePrinterStatusResponse usb = doctor.GetDeviceStatus(UsbPid);

            Assert.Equal("SUCCESS", network.result);
            // The lists are compared in sequence, so the order of the alerts counts as well as
            // their severity and priority.
            Assert.Equal(new[] { (PrinterStatus.inPowerSave, StatusSeverity.Info, 0), (PrinterStatus.trayEmpty, StatusSeverity.Error, 10), (PrinterStatus.cartridgeVeryLow, StatusSeverity.StrictWarning, 30) },
                network.deviceStatusList.Select(status => (status.eStatus, status.eSeverity, status.priority)));
            Assert.Equal("SUCCESS", usb.result);
            Assert.Equal(new[] { (PrinterStatus.ready, StatusSeverity.Info, 0) }, usb.deviceStatusList.Select(status => (status.eStatus, status.eSeverity, status.priority)));
        }

        [Fact]
        public void GetSupplyInkLevels_GivesCmykLevels_NetworkAndUsb()
        {
            PsdrRetrievePrinterSupplyInkLevels color = doctor.GetSupplyInkLevels("127.0.0.2");
            PsdrRetrievePrinterSupplyInkLevels mono = doctor.GetSupplyInkLevels("127.0.0.3");
            PsdrRetrievePrinterSupplyInkLevels usb = doctor.GetSupplyInkLevels(UsbPid);

            Assert.Equal((PsdrRetrievePrinterSupplyInkLevels.DeviceColorType.COLOR, 62, 55, 71, 8), (color.eColorType, color.CyanInkLevel, color.MegentaInkLevel, color.YellowInkLevel, color.BlackInkLevel));
            // On the mono printer the cyan level is -1; only black has a level.
            Assert.Equal((PsdrRetrievePrinterSupplyInkLevels.DeviceColorType.MONO, -1, 3), (mono.eColorType, mono.CyanInkLevel, mono.BlackInkLevel));
            // The USB printer's tri-color cartridge gives its level to C, M and Y.
            Assert.Equal((PsdrRetrievePrinterSupplyInkLevels.DeviceColorType.COLOR, 45, 45, 45, 80), (usb.eColorType, usb.CyanInkLevel, usb.MegentaInkLevel, usb.YellowInkLevel, usb.BlackInkLevel));
        }

        [Fact]
        public void GetSupplyStatus_GivesEachSupplysStateWithoutTheCmykKey_NetworkAndUsb()
        {
            // xUnit compares the dictionaries by key and value, ignoring order. There is no CMYK
            // key.
            Assert.Equal(new Dictionary<string, string> { ["C"] = "ok", ["M"] = "ok", ["Y"] = "ok", ["K"] = "low" }, doctor.GetSupplyStatus("127.0.0.2"));
            // The USB printer reports its tri-color supply under one CMY key.
            Assert.Equal(new Dictionary<string, string> { ["CMY"] = "ok", ["K"] = "ok" }, doctor.GetSupplyStatus(UsbPid));
        }

        [Fact]
        public void GetPrinterSerialNumber_NetworkAndUsb()
        {
            Assert.Equal(Printer("127.0.0.2").SerialNumber, doctor.GetPrinterSerialNumber("127.0.0.2"));
            Assert.Equal(Printer(null).SerialNumber, doctor.GetPrinterSerialNumber(UsbPid));
        }

        [Fact]
        public void GetPrinterProductNumber_NetworkAndUsb()
        {
            Assert.Equal(Printer("127.0.0.3").ProductNumber, doctor.GetPrinterProductNumber("127.0.0.3"));
            Assert.Equal(Printer(null).ProductNumber, doctor.GetPrinterProductNumber(UsbPid));
        }

        [Fact]
        public void GetPrinterBornOnDate_NetworkAndUsb()
        {
            Assert.Equal("2021-03-04", doctor.GetPrinterBornOnDate("127.0.0.2"));
            Assert.Equal("2022-06-15", doctor.GetPrinterBornOnDate(UsbPid));
            // A USB reply with Content-Length that also says Connection: close.
            EditPrinter(null, "usbConnectionClose", true);
            // The date must stay the same when the reply also says Connection: close.
            Assert.Equal("2022-06-15", doctor.GetPrinterBornOnDate(UsbPid));
        }

        [Fact]
        public void GetPrinterWarrantyStatus_FollowsThePrintersWarranty_NetworkAndUsb()
        {
            Assert.Equal(DeviceWarrantyStatus.Active, doctor.GetPrinterWarrantyStatus("127.0.0.2"));
            Assert.Equal(DeviceWarrantyStatus.Expired, doctor.GetPrinterWarrantyStatus("127.0.0.3"));
            // The printer's warranty field decides the result; "void" and "revoked" map to their
            // own values.
            EditPrinter("127.0.0.2", "warranty", "void");
            Assert.Equal(DeviceWarrantyStatus.Void, doctor.GetPrinterWarrantyStatus("127.0.0.2"));
            EditPrinter("127.0.0.2", "warranty", "revoked");
            Assert.Equal(DeviceWarrantyStatus.Revoked, doctor.GetPrinterWarrantyStatus("127.0.0.2"));
            Assert.Equal(DeviceWarrantyStatus.Active, doctor.GetPrinterWarrantyStatus(UsbPid));
        }

        [Fact]
        public void PrinterReads_WhereNoPrinterAnswers_GiveTheFailureResult()
        {
            PsdrRetrievePrinterStatusResponse status = doctor.GetDeviceStatus(NoPrinter);
            PsdrRetrievePrinterSupplyInkLevels levels = doctor.GetSupplyInkLevels(NoPrinter);

            // A failed read gives "FAILURE" and a null list, not an empty one.
            Assert.Equal("FAILURE", status.result);
            Assert.Null(status.deviceStatusList);
            Assert.Equal(("FAILURE", PsdrRetrievePrinterSupplyInkLevels.DeviceColorType.Unknown), (levels.result, levels.eColorType));
            // These reads give null when no printer answers.
            Assert.Null(doctor.GetSupplyStatus(NoPrinter));
            Assert.Null(doctor.GetPrinterSerialNumber(NoPrinter));
            Assert.Null(doctor.GetPrinterProductNumber(NoPrinter));
            Assert.Null(doctor.GetPrinterBornOnDate(NoPrinter));
            // The warranty read gives Unknown instead of null.
            Assert.Equal(DeviceWarrantyStatus.Unknown, doctor.GetPrinterWarrantyStatus(NoPrinter));
        }

        [Fact]
        public void ResetPrinter_CarriesOutEachResetOnThePrinter_NetworkAndUsb()
        {
            Assert.Equal(PrinterResetResult.Success, doctor.ResetPrinter(DeviceConnection.Network, "127.0.0.2", ResetType.FactoryDefaults));
            // Each reset type leaves its own mark: "all" for FactoryDefaults, "network" for
            // Network.
            Assert.Equal("all", Printer("127.0.0.2").LastReset);
            Assert.Equal(PrinterResetResult.Success, doctor.ResetPrinter(DeviceConnection.Network, "127.0.0.2", ResetType.Network));
            Assert.Equal("network", Printer("127.0.0.2").LastReset);
            // A memory reset is scheduled for the next boot, then the printer is power cycled.
            Assert.Equal(PrinterResetResult.Success, doctor.ResetPrinter(DeviceConnection.Network, "127.0.0.2", ResetType.Memory));
            // Since Reset this printer has been power cycled once, by the memory reset alone.
            Assert.Equal(("semi", 1), (Printer("127.0.0.2").LastReset, Printer("127.0.0.2").PowerCycles));
            // With the printer's credentials, the password is reset too.
            Assert.Equal(PrinterResetResult.Success, doctor.ResetPrinter(DeviceConnection.Network, "127.0.0.3", ResetType.FactoryDefaults, "admin", "12345678"));
            // Afterwards the password is empty.
            Assert.Equal(("all", ""), (Printer("127.0.0.3").LastReset, Printer("127.0.0.3").Password));

            Assert.Equal(PrinterResetResult.Success, doctor.ResetPrinter(DeviceConnection.Usb, UsbPid, ResetType.FactoryDefaults));
            Assert.Equal("all", Printer(null).LastReset);
        }

        [Fact]
        public void RestartPrinter_PowerCyclesThePrinter_NetworkAndUsb()
        {
            Assert.Equal(PrinterResetResult.Success, doctor.RestartPrinter(DeviceConnection.Network, "127.0.0.2", RestartType.PowerCycle));
            Assert.Equal(PrinterResetResult.Success, doctor.RestartPrinter(DeviceConnection.Network, "127.0.0.2", RestartType.DirtyPowerCycle));
            // Each restart type is counted apart: one clean and one dirty power cycle.
            Assert.Equal((1, 1), (Printer("127.0.0.2").PowerCycles, Printer("127.0.0.2").DirtyPowerCycles));

            Assert.Equal(PrinterResetResult.Success, doctor.RestartPrinter(DeviceConnection.Usb, UsbPid, RestartType.PowerCycle));
            Assert.Equal(1, Printer(null).PowerCycles);
        }

        [Fact]
        public void ResetAndRestart_GiveUnauthorizedInvalidIpAddressAndProductActionNotSupported()
        {
            // A wrong password gives Unauthorized.
            Assert.Equal(PrinterResetResult.Unauthorized, doctor.ResetPrinter(DeviceConnection.Network, "127.0.0.3", ResetType.FactoryDefaults, "admin", "wrong"));
            // An octet of 300 makes the address invalid.
            Assert.Equal(PrinterResetResult.InvalidIpAddress, doctor.ResetPrinter(DeviceConnection.Network, "127.0.0.300", ResetType.FactoryDefaults));
            // The right credentials still don't allow a dirty power cycle on 127.0.0.3.
            Assert.Equal(PrinterResetResult.ProductActionNotSupported, doctor.RestartPrinter(DeviceConnection.Network, "127.0.0.3", RestartType.DirtyPowerCycle, "admin", "12345678"));
            // None of the refused calls changed the printer: no reset mark, no dirty cycle, and
            // the old password.
            NetworkPrinter printer = Printer("127.0.0.3");
            Assert.Null(printer.LastReset);
            Assert.Equal((0, "12345678"), (printer.DirtyPowerCycles, printer.Password));
        }

        [Fact]
        public void EnableAutoFirmwareUpdate_EnablesTheWebFirmwareUpdate_NetworkAndUsb()
        {
            Assert.Equal(AutoFirmwareUpdateResult.Success, doctor.EnableAutoFirmwareUpdate(DeviceConnection.Network, "127.0.0.2"));
            Assert.Equal(AutoFirmwareUpdateResult.Success, doctor.EnableAutoFirmwareUpdate(DeviceConnection.Usb, UsbPid));

            // Both the network and the USB printer must end with auto check and auto update
            // enabled.
            foreach (PrinterFirmwareUpdate settings in new[] { Printer("127.0.0.2").FirmwareUpdate, Printer(null).FirmwareUpdate })
            {
                Assert.Equal(("enabled", "enabled"), (settings.AutoCheck, settings.AutoUpdate));
            }
        }

        [Fact]
        public void GetIPV6AddressFromLEDM_GivesTheLinkLocalAddressOfThePrintersAdapter()
        {
            // The expected value is the first IPv6 address of the printer's first adapter.
            Assert.Equal(Printer("127.0.0.2").Adapters[0].Ipv6[0], doctor.GetIPV6AddressFromLEDM("127.0.0.2"));
        }

        [Fact]
        public void GetIPV4AddressFromLEDM_GivesThePrintersIpv4Address()
        {
            // This call takes the printer's Ipv6 value and must give back its IPv4 address,
            // 127.0.0.3.
            Assert.Equal("127.0.0.3", doctor.GetIPV4AddressFromLEDM(Printer("127.0.0.3").Ipv6));
        }
    }
}
