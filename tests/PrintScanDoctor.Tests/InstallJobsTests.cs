using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Ixvevo.CDMDataEventHandler;
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json.Linq;
using Stubs.Network;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The install jobs: a WSD printer's queue over WS-Discovery, and the Smart Driver jobs and DownloadFile on the
    /// download-site stand-in (drivers.example, downloads.example).
    /// </summary>
    [Collection("stand-ins")]
    public class InstallJobsTests
    {
        private const string SiteFolder = "/pub/softlib/software13/printers/";
        private const string RoamQueue = "HP Smart Printing";
        private const string RoamQueuePort = "HPSmartPrintingPort";
        private const string SmartDriver = "HP Smart Universal Printing";
        private const string InstalledVersion = "61.210.1.1";
        private const string NewerVersion = "61.215.2.7";
        private readonly StandIns standIns;

        public InstallJobsTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Reset();
        }

        /// <summary>
        /// The tests that count driverInfo events build their doctor here, initialized with true.
        /// The other tests skip Initialize.
        /// </summary>
        private static Ixvevo.PrintScanDoctor.PrintScanDoctor OptedIn()
        {
            var doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();
            doctor.Initialize(true, "install-tests");
            return doctor;
        }

        /// <summary>
        /// Counts only outbox lines whose eventType is driverInfo, and gives 0 before the outbox
        /// exists. Every line must parse as a JSON object, or JObject.Parse throws.
        /// </summary>
        private static int DriverInfoEvents()
        {
            return File.Exists(CDMDataHandler.OutboxPath) ? File.ReadLines(CDMDataHandler.OutboxPath).Count(line => (string)JObject.Parse(line)["eventType"] == "driverInfo") : 0;
        }

        /// <summary>
        /// Rewrites the downloadSite object of the network file in place. The edit lasts until the
        /// next Reset.
        /// </summary>
        private void EditSite(Action<JObject> edit)
        {
            JObject network = JObject.Parse(File.ReadAllText(standIns.NetworkPath));
            edit((JObject)network["downloadSite"]);
            File.WriteAllText(standIns.NetworkPath, network.ToString());
        }

        private void RemoveQueue(string name, string portName = null)
        {
            standIns.EditMachine(machine =>
            {
                machine["printQueues"].First(queue => (string)queue["name"] == name).Remove();
                machine["ports"].FirstOrDefault(port => (string)port["portName"] == portName)?.Remove();
            });
        }

        /// <summary>
        /// Port and Queue give null when nothing matches, so a test can assert a removal. Driver
        /// uses First and throws instead.
        /// </summary>
        private JToken Port(string name)
        {
            return standIns.Machine["ports"].FirstOrDefault(port => (string)port["portName"] == name);
        }

        private JToken Queue(string name)
        {
            return standIns.Machine["printQueues"].FirstOrDefault(queue => (string)queue["name"] == name);
        }

        private JToken Driver(string name)
        {
            return standIns.Machine["drivers"].First(driver => (string)driver["name"] == name);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InstallPrinterDevice_ByAddressOrId_InstallsTheWsdQueueAndUpdatesItsDriver(bool byAddress)
        {
            NetworkPrinter printer = standIns.Printers[0];
            // Only the queue is removed, so the install has to create it again for the asserts to
            // pass.
            RemoveQueue(printer.Model);
            var request = new PsdrInstallRequest { DiscoveryTimeout = 2000 };
            if (byAddress)
            {
                request.IpAddress = printer.Address;
            }
            else
            {
                request.UUId = printer.EndpointId;
            }
            var updates = new List<PsdrUpdateDriverResponse>();
            // Every update response is collected, so Assert.Single below demands exactly one
            // driver update.
            request.UpdateDriverResponse += updates.Add;
            // The count is taken first because the outbox can already hold lines; the test expects
            // exactly one more.
            int events = DriverInfoEvents();

            PsdrInstallPrinterResponse response = OptedIn().InstallPrinterDevice(request);

            Assert.Equal(PsdrInstallResult.Success, response.Result);
            Assert.Equal(printer.Model, response.PrintQueueName);
            Assert.Equal(PsdrWifiNetworkCategory.Private, response.NetworkCategory);
            string portName = (string)Queue(printer.Model)["portName"];
            Assert.StartsWith("WSD-", portName);
            Assert.Equal(printer.Address, (string)Port(portName)["ipAddress"]);
            Assert.Equal(PsdrUpdateDriverResult.Success, Assert.Single(updates).Result);
            // After the update the queue's driver is the model name followed by " PCL-3".
            Assert.Equal(printer.Model + " PCL-3", (string)Queue(printer.Model)["driverName"]);
            Assert.Equal(events + 1, DriverInfoEvents());
        }

        [Fact]
        public void InstallPrinterDevice_WhereNoPrinterAnswers_GivesDeviceDiscoveryFailed()
        {
            var doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();

            Assert.Equal(PsdrInstallResult.DeviceDiscoveryFailed, doctor.InstallPrinterDevice(new PsdrInstallRequest { IpAddress = "127.0.0.9", DiscoveryTimeout = 300 }).Result);
            // A fresh random uuid matches no printer.
            Assert.Equal(PsdrInstallResult.DeviceDiscoveryFailed, doctor.InstallPrinterDevice(new PsdrInstallRequest { UUId = "urn:uuid:" + Guid.NewGuid(), DiscoveryTimeout = 300 }).Result);
        }

        [Fact]
        public void DownloadSmartDriverPackageInfo_ParsesTheSitesPackageInfo()
        {
            SmartDriverPackageInfo info = new Ixvevo.PrintScanDoctor.PrintScanDoctor().DownloadSmartDriverPackageInfo();

            Assert.Equal(SmartDriver, info.DriverName);
            Assert.Equal(RoamQueue, info.RQueueName);
            Assert.Equal(RoamQueuePort, info.RQueuePortName);
            Assert.Equal(InstalledVersion, info.DriverVersion);
            Assert.Equal("hpsup64.inf", info.DriverInfFileName);
            // The driver package link is https, while the metadata link below is ftp.
            Assert.Equal($"https://downloads.example{SiteFolder}SUPD/SmartDriver-{InstalledVersion}-x64.zip", info.DriverPackageDownloadLink);
            Assert.Equal($"ftp://downloads.example{SiteFolder}SUPD/SmartDriverDeviceMetadata.zip", info.DXPPackageDownloadLink);
        }

        [Fact]
        public void DownloadSmartDriver_DownloadsThePackageUnlessARoamQueueIsInstalled()
        {
            var doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();
            // The archive is expected in the temp folder, under the package's file name. It is
            // deleted first, so File.Exists only sees this run's download.
            string archive = Path.Combine(Path.GetTempPath(), $"SmartDriver-{InstalledVersion}-x64.zip");
            File.Delete(archive);

            // With true, and with the roam queue from Reset still present, the call gives false,
            // no package info and no file.
            PsdrDownloadSmartDriverResponse skipped = doctor.DownloadSmartDriver(true);
            Assert.False(skipped.Result);
            Assert.Null(skipped.PackageInfo);
            Assert.False(File.Exists(archive));

            // With false the package is downloaded even though the roam queue is installed.
            PsdrDownloadSmartDriverResponse downloaded = doctor.DownloadSmartDriver(false);
            Assert.True(downloaded.Result);
            Assert.Equal(archive, downloaded.PackageInfo.DriverPackageDownloadPath);
            Assert.Equal(RoamQueue, downloaded.PackageInfo.RQueueName);
            // The file must open as a zip and hold the inf named in the package info.
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                Assert.Contains(downloaded.PackageInfo.DriverInfFileName, zip.Entries.Select(entry => entry.Name));
            }
            File.Delete(archive);
        }

        [Fact]
        public void InstallSmartDriver_StagesTheDriverAndMakesTheRoamQueueDefault()
        {
            // The queue and its port are both removed, so the install must recreate both.
            RemoveQueue(RoamQueue, RoamQueuePort);
            EditSite(site => site["publishedVersion"] = NewerVersion);
            int events = DriverInfoEvents();

            PsdrInstallPrinterResponse response = OptedIn().InstallSmartDriver();

            Assert.Equal(PsdrInstallResult.Success, response.Result);
            Assert.Equal(RoamQueue, response.PrintQueueName);
            Assert.Equal(NewerVersion, (string)Driver(SmartDriver)["version"]);
            JToken queue = Queue(RoamQueue);
            Assert.True((bool)queue["isRoamQueue"]);
            Assert.Equal(RoamQueuePort, (string)queue["portName"]);
            Assert.Equal("Local Port", (string)Port(RoamQueuePort)["portDescription"]);
            Assert.Equal(SmartDriver, (string)queue["driverName"]);
            Assert.Equal(RoamQueue, (string)standIns.Machine["defaultQueue"]);
            Assert.Equal(events + 1, DriverInfoEvents());
        }

        [Fact]
        public void InstallSmartDriver_WithTheSiteFailing_FailsUnlessHandedAnEarlierDownload()
        {
            var doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();
            // Only the queue is removed here; its port stays.
            RemoveQueue(RoamQueue);
            SmartDriverPackageInfo downloaded = doctor.DownloadSmartDriver(false).PackageInfo;
            EditSite(site => ((JObject)site["files"]).Remove($"{SiteFolder}SUPD/SmartDriver-{InstalledVersion}-x64.zip"));

            // The install fails without the site's package and leaves no queue behind.
            Assert.Equal(PsdrInstallResult.DriverDownloadFailed, doctor.InstallSmartDriver().Result);
            Assert.Null(Queue(RoamQueue));

            // Handing over the earlier download lets the install succeed without the site.
            Assert.Equal(PsdrInstallResult.Success, doctor.InstallSmartDriver(downloaded).Result);
            Assert.NotNull(Queue(RoamQueue));
            File.Delete(downloaded.DriverPackageDownloadPath);
        }

        [Fact]
        public void UpgradeSmartDriver_ReplacesTheDriverOnlyWhenTheSiteHasANewerOne()
        {
            // The site publishes the installed version, so this first upgrade must succeed and
            // leave the machine JSON unchanged.
            var doctor = OptedIn();
            string machine = standIns.Machine.ToString();
            int events = DriverInfoEvents();

            Assert.Equal(PsdrInstallResult.Success, doctor.UpgradeSmartDriver().Result);
            Assert.Equal(machine, standIns.Machine.ToString());

            EditSite(site => site["publishedVersion"] = NewerVersion);
            PsdrInstallPrinterResponse response = doctor.UpgradeSmartDriver();

            Assert.Equal(PsdrInstallResult.Success, response.Result);
            Assert.Equal(RoamQueue, response.PrintQueueName);
            Assert.Equal(NewerVersion, (string)Driver(SmartDriver)["version"]);
            Assert.Equal(SmartDriver, (string)Queue(RoamQueue)["driverName"]);
            // Two driverInfo events in all, counted from before the first upgrade call.
            Assert.Equal(events + 2, DriverInfoEvents());
        }

        [Fact]
        public void InstallSmartDriverDeviceMetadataPackage_InstallsTheSitesPackageAndRefusesAWrongOne()
        {
            var doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();

            Assert.Equal(PsdrInstallDXPResult.Success, doctor.InstallSmartDriverDeviceMetadataPackage().Result);
            Assert.Equal("HPSmartUniversalPrinting.devicemetadata-ms", (string)Assert.Single(standIns.Machine["deviceMetadata"]));

            // The metadata zip is replaced by one holding only a readme, which gives the structure
            // error.
            EditSite(site => site["files"][$"{SiteFolder}SUPD/SmartDriverDeviceMetadata.zip"] = new JObject { ["readme.txt"] = "no metadata" });
            Assert.Equal(PsdrInstallDXPResult.InvalidDeviceMetadataPackageStructure, doctor.InstallSmartDriverDeviceMetadataPackage().Result);
        }

        [Fact]
        public void DownloadFile_ReturnsTheBodyOverHttpsAndEmptyWhenUnreachable()
        {
            string path = SiteFolder + "PSDR/MonitorConfig.json";
            // The expected body is read from the network file, so the test follows whatever that
            // file holds.
            string body = (string)JObject.Parse(File.ReadAllText(standIns.NetworkPath))["downloadSite"]["files"][path];

            Assert.Equal(body, Ixvevo.PrintScanDoctor.PrintScanDoctor.DownloadFile("https://downloads.example" + path));
            // An ftp link on the other host gives the same body.
            Assert.Equal(body, Ixvevo.PrintScanDoctor.PrintScanDoctor.DownloadFile("ftp://drivers.example" + path));
            // An unreachable host gives an empty string.
            Assert.Equal(string.Empty, Ixvevo.PrintScanDoctor.PrintScanDoctor.DownloadFile("https://127.0.0.11" + path));
        }
    }
}
