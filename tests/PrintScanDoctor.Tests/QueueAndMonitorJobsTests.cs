using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvevo.CDMDataEventHandler;
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json.Linq;
using Xunit;
using Doctor = Ixvevo.PrintScanDoctor.PrintScanDoctor;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The print-queue and roam-queue jobs, on the stand-ins (this file); the monitor, scheduled-task,
    /// Wi-Fi and app jobs in QueueAndMonitorJobsTests.Tasks.cs.
    /// </summary>
    [Collection("stand-ins")]
    public partial class QueueAndMonitorJobsTests
    {
        /// <summary>
        /// These names must match the queues in the tracked machine file.
        /// </summary>
        private const string RoamQueue = "HP Smart Printing";
        private const string WsdQueue = "HP OfficeJet Pro 9010 series";
        private const string UsbQueue = "HP DeskJet 2700 series";

        private readonly StandIns standIns;

        public QueueAndMonitorJobsTests(StandIns standIns)
        {
            this.standIns = standIns;
            // xUnit builds a new instance of this class per test, so every test starts from the
            // tracked files even though StandIns is shared.
            standIns.Reset();
        }

        /// <summary>
        /// Parsed fresh on each access, in file order.
        /// </summary>
        private List<string> MachineQueues => standIns.Machine["printQueues"].Select(queue => (string)queue["name"]).ToList();

        [Fact]
        public void GetInstalledPrintQueues_NamesTheStandInPcQueues()
        {
            // Names and order must both match the file.
            Assert.Equal(MachineQueues, Doctor.GetInstalledPrintQueues());
        }

        [Fact]
        public void GetInstalledSystemPrintQueues_GivesEachQueueDetails_AndFalseLeavesOutStandardQueues()
        {
            Dictionary<string, SystemPrintQueue> queues = Doctor.GetInstalledSystemPrintQueues(true).ToDictionary(queue => queue.Name);
            Assert.Equal(MachineQueues, queues.Keys);

            SystemPrintQueue roam = queues[RoamQueue];
            Assert.True(roam.IsRoamQueue);
            Assert.Equal("HP Smart Universal Printing", roam.DriverName);
            Assert.Equal("HPSmartPrintingPort", roam.PortName);
            Assert.Equal("HPSmartUniversalPrinting", roam.HardwareIDs);
            Assert.Equal("00000000-0000-0000-ffff-ffffffffffff", roam.ContainerIDPnPData);

            SystemPrintQueue wsd = queues[WsdQueue];
            Assert.True(wsd.IsDefault);
            Assert.False(wsd.IsRoamQueue);
            Assert.Equal(@"WSDPRINT\HPOfficeJet_Pro_9010_serC202", wsd.HardwareIDs);
            Assert.Equal("16a65700-007c-1000-bb49-3c2af4b1c202", wsd.ContainerIDPnPData);
            Assert.Equal("HP OfficeJet Pro 9010 series", wsd.DxpModelName);
            Assert.Equal("USB001", queues[UsbQueue].PortNamePnPData);

            // With false, of this machine's queues only "Microsoft Print to PDF" is left out; the
            // order of the rest is kept.
            Assert.Equal(MachineQueues.Where(name => name != "Microsoft Print to PDF"), Doctor.GetInstalledSystemPrintQueues(false).Select(queue => queue.Name));
        }

        [Fact]
        public void SetDefaultPrintQueue_MakesTheQueueTheDefault()
        {
            Assert.True(new Doctor().SetDefaultPrintQueue(UsbQueue));
            Assert.Equal(UsbQueue, (string)standIns.Machine["defaultQueue"]);
        }

        [Fact]
        public void DeletePrintQueue_RemovesTheQueue()
        {
            Assert.True(new Doctor().DeletePrintQueue(UsbQueue));
            Assert.DoesNotContain(UsbQueue, MachineQueues);
        }

        [Fact]
        public void SetDefaultAndDeletePrintQueue_WithoutAQueue_ReturnFalse()
        {
            Doctor doctor = new Doctor();
            Assert.False(doctor.SetDefaultPrintQueue(""));
            Assert.False(doctor.DeletePrintQueue("No Such Queue"));
            // Both failed calls leave the default untouched; WsdQueue is the starting default.
            Assert.Equal(WsdQueue, (string)standIns.Machine["defaultQueue"]);
        }

        [Fact]
        public void DeletePrintQueue_WithTelemetryOptedIn_WritesOneDeleteEvent()
        {
            // Earlier tests may already have written to the outbox, or it may not exist yet, so
            // the lines are counted first and exactly one more is expected.
            int before = File.Exists(CDMDataHandler.OutboxPath) ? File.ReadAllLines(CDMDataHandler.OutboxPath).Length : 0;
            Doctor doctor = new Doctor();
            doctor.Initialize(true, "app-instance-7");

            Assert.True(doctor.DeletePrintQueue(UsbQueue));

            string[] events = File.ReadAllLines(CDMDataHandler.OutboxPath);
            Assert.Equal(before + 1, events.Length);
            JObject deleteEvent = JObject.Parse(events.Last());
            Assert.Equal("app-instance-7", (string)deleteEvent["app"]["appInstanceId"]);
            // The USB queue is reported as "MS Queue".
            Assert.Equal("MS Queue", (string)deleteEvent["driverData"]["printQueueType"]);
        }

        [Fact]
        public void IsRoamQueueInstalled_AllForms_FindTheRoamQueueAndItsDriverVersion()
        {
            Doctor doctor = new Doctor();
            Assert.True(doctor.IsRoamQueueInstalled());

            Assert.True(doctor.IsRoamQueueInstalled(out string name));
            Assert.Equal(RoamQueue, name);

            Assert.True(doctor.IsRoamQueueInstalled(out name, out string driverVersion));
            Assert.Equal(RoamQueue, name);
            // The version belongs to the roam queue's driver.
            Assert.Equal("61.210.1.1", driverVersion);
        }

        [Fact]
        public void SetRoamQueueAsDefault_TurnsIsRoamQueueInstalledAndSetAsDefaultTrue()
        {
            Doctor doctor = new Doctor();
            // At start the roam queue is installed but not the default, because WsdQueue is.
            Assert.Equal(PsdrBoolResult.False, doctor.IsRoamQueueInstalledAndSetAsDefault());

            Assert.Equal(PsdrBoolResult.True, doctor.SetRoamQueueAsDefault());

            Assert.Equal(RoamQueue, (string)standIns.Machine["defaultQueue"]);
            Assert.Equal(PsdrBoolResult.True, doctor.IsRoamQueueInstalledAndSetAsDefault());
        }

        [Fact]
        public void DeleteRoamQueue_RemovesTheRoamQueue()
        {
            Doctor doctor = new Doctor();
            Assert.True(doctor.DeleteRoamQueue());
            Assert.DoesNotContain(RoamQueue, MachineQueues);
            Assert.False(doctor.IsRoamQueueInstalled());
        }
    }
}
