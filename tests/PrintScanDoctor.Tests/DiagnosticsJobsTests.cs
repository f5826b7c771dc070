using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvevo.CDMDataEventHandler;
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The diagnostics jobs on the stand-ins: each test puts a fault into the stand-in PC, lets the
    /// job diagnose and fix it, and diagnoses again to see the fault gone.
    /// </summary>
    [Collection("stand-ins")]
    public class DiagnosticsJobsTests
    {
        private const string NetworkQueue = "HP OfficeJet Pro 9010 series";
        private const string UsbQueue = "HP DeskJet 2700 series";
        private const string WsdPort = "WSD-5e1e8a3b-6f2d-4c1a-9a77-2b0c4d6e8f10";
        private const string WsdPrinterKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:16a65700-007c-1000-bb49-3c2af4b1c202";
        private const string TcpIpPortsKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\";

        private readonly StandIns standIns;
        /// <summary>
        /// xUnit makes a new instance of this class for every test, so each test gets its own
        /// doctor.
        /// </summary>
        private readonly Ixvevo.PrintScanDoctor.PrintScanDoctor doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();

        public DiagnosticsJobsTests(StandIns standIns)
        {
            this.standIns = standIns;
            // Runs before every test, so no test sees another test's faults or fixes.
            standIns.Reset();
        }

        [Fact]
        public void PrintSpooler_StoppedAndManual_IsStartedAndSetAutomatic()
        {
            standIns.EditMachine(machine =>
            {
                // These are Win32 service codes: state 1 is stopped and start type 3 is manual
                // (demand start).
                machine["services"]["Spooler"]["state"] = 1;
                machine["services"]["Spooler"]["startupType"] = 3;
            });

            AssertFixed(TestId.PrintSpooler,
                new[] { DetectedProblemId.SpoolerNotRunning, DetectedProblemId.SpoolerServiceStartupTypeNotAuto },
                new[] { FixActionId.StartSpoolerService, FixActionId.SetSpoolerServiceStartupTypeAuto });
            // After the fix the service must be running (4) with automatic start (2).
            Assert.Equal(4, (int)standIns.Machine["services"]["Spooler"]["state"]);
            Assert.Equal(2, (int)standIns.Machine["services"]["Spooler"]["startupType"]);
        }

        [Fact]
        public void PrintSpooler_SpoolerStateNotRead_FixAddsNoSpoolerEntry()
        {
            // The queue's device container is gone, so diagnosis reads no spooler state.
            standIns.EditMachine(machine =>
            {
                ((JArray)machine["containers"]).Where(container => (string)container["id"] == "{16a65700-007c-1000-bb49-3c2af4b1c202}").ToList().ForEach(container => container.Remove());
                machine["services"]["Spooler"]["startupType"] = 3;
            });

            AssertFixed(TestId.PrintSpooler, new[] { DetectedProblemId.SpoolerServiceStartupTypeNotAuto }, new[] { FixActionId.SetSpoolerServiceStartupTypeAuto });
        }

        [Fact]
        public void DeviceManager_UsbQueueWithoutHardwareId_DisabledUsbNodeIsEnabled()
        {
            standIns.EditMachine(machine =>
            {
                // With the queue's HardwareID cleared, the disabled USB node must still be found
                // and enabled.
                machine["registry"][@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + UsbQueue + @"\PnPData"]["HardwareID"]["valueData"] = JValue.CreateNull();
                machine["devices"].First(node => (string)node["id"] == @"USB\VID_03F0&PID_1D17\TH1C2D3E4F")["enabled"] = false;
            });

            PsdrTestResponse response = Run(TestId.DeviceManager, RequestType.DiagnoseAndFix, UsbQueue);

            Assert.Equal(DetectedProblemId.DeviceInstanceIsDisabled, response.DiagnoseInfo.DetectedProblemList.Single().ProblemId);
            Assert.Equal(FixResult.Success, response.FixInfo.Result);
            Assert.True((bool)standIns.Machine["devices"].First(node => (string)node["id"] == @"USB\VID_03F0&PID_1D17\TH1C2D3E4F")["enabled"]);
        }

        [Fact]
        public void PrintJobStuckInQueue_Jobs_AreCleared()
        {
            EditQueue(NetworkQueue, queue => queue["jobs"] = 2);

            AssertFixed(TestId.PrintJobStuckInQueue, new[] { DetectedProblemId.JobsStuckInPrintQueue }, new[] { FixActionId.ClearAllPrintJobs });
            Assert.Equal(0, (int)Queue(NetworkQueue)["jobs"]);
        }

        [Fact]
        public void DeviceManager_DisabledNode_IsEnabled()
        {
            standIns.EditMachine(machine => machine["devices"].First(node => (string)node["id"] == @"SWD\PRINTENUM\" + WsdPort)["enabled"] = false);

            AssertFixed(TestId.DeviceManager, new[] { DetectedProblemId.DeviceInstanceIsDisabled }, new[] { FixActionId.DeviceEnable });
            Assert.True((bool)standIns.Machine["devices"].First(node => (string)node["id"] == @"SWD\PRINTENUM\" + WsdPort)["enabled"]);
        }

        [Fact]
        public void PrintQueueErrors_Paused_IsResumed()
        {
            // Status bit 0x1 is paused. The fix must clear it and leave no other bits set.
            EditQueue(NetworkQueue, queue => queue["status"] = 0x1);

            AssertFixed(TestId.PrintQueueErrors, new[] { DetectedProblemId.PrinterStatePaused }, new[] { FixActionId.SetPrinterStatusResume });
            Assert.Equal(0, (int)Queue(NetworkQueue)["status"]);
        }

        [Fact]
        public void PrintQueueErrors_ErrorAndPaperJam_HaveNoAutomaticFix()
        {
            // Error (0x2) and paper jam (0x8) are reported in that order. The status stays
            // untouched because there is no automatic fix.
            EditQueue(NetworkQueue, queue => queue["status"] = 0x2 | 0x8);

            PsdrTestResponse response = Run(TestId.PrintQueueErrors, RequestType.DiagnoseAndFix);

            Assert.Equal(new[] { DetectedProblemId.PrinterStateError, DetectedProblemId.PrinterStatePaperJam }, response.DiagnoseInfo.DetectedProblemList.Select(problem => problem.ProblemId));
            Assert.Equal(FixResult.FailedAutoFixNotSupported, response.FixInfo.Result);
            Assert.All(response.FixInfo.AttemptedFixActionList, action => Assert.Equal(FixActionId.NoAction, action.ActionId));
            Assert.Equal(0x2 | 0x8, (int)Queue(NetworkQueue)["status"]);
        }

        [Fact]
        public void DriverCheck_ReportsTheSpoolerCheck()
        {
            standIns.EditMachine(machine => machine["services"]["Spooler"]["state"] = 1);

            // The only fault is a stopped spooler, yet DriverCheck reports it and starts the
            // service.
            AssertFixed(TestId.DriverCheck, new[] { DetectedProblemId.SpoolerNotRunning }, new[] { FixActionId.StartSpoolerService });
        }

        [Fact]
        public void PrinterOffline_UsePrinterOffline_IsUnchecked()
        {
            // The OR keeps the queue's other attribute bits. Only the 0x400 (use printer offline)
            // bit is checked afterwards.
            EditQueue(NetworkQueue, queue => queue["attributes"] = (int)queue["attributes"] | 0x400);

            AssertFixed(TestId.PrinterOffline, new[] { DetectedProblemId.UsePrinterOfflineChecked }, new[] { FixActionId.UncheckUsePrinterOffline });
            Assert.Equal(0, (int)Queue(NetworkQueue)["attributes"] & 0x400);
        }

        [Fact]
        public void PrinterOffline_PortAddressNotAnswering_GetsAPortToTheDiscoveredPrinter()
        {
            // Loopback's broadcast address: no printer answers there.
            standIns.EditMachine(machine => machine["registry"][WsdPrinterKey]["LocationInformation"]["valueData"] = "http://127.255.255.255:80/wsd/device#0");

            PsdrTestResponse response = AssertFixed(TestId.PrinterOffline, new[] { DetectedProblemId.PortIPAddressUnreachable },
                new[] { FixActionId.CheckDeviceOnline, FixActionId.CreateTcpIpPort, FixActionId.AssignNewPrinterPort });
            Assert.Equal("127.0.0.2", response.FixInfo.IPAddress);
            string portName = (string)Queue(NetworkQueue)["portName"];
            Assert.Equal("IP4_16a65700-007c-1000-bb49-3c2af4b1c202_127.0.0.2", portName);
            Assert.Equal("127.0.0.2", (string)standIns.Machine["registry"][TcpIpPortsKey + portName]["HostName"]["valueData"]);
        }

        [Fact]
        public void PortMismatch_QueueOnAnotherAddress_GetsItsMatchingPort()
        {
            standIns.EditMachine(machine =>
            {
                ((JArray)machine["ports"]).Add(new JObject { ["portName"] = "IP_127.0.0.3", ["portDescription"] = "Standard TCP/IP Port", ["ipAddress"] = "127.0.0.3" });
                machine["registry"][TcpIpPortsKey + "IP_127.0.0.3"] = new JObject { ["HostName"] = new JObject { ["dataType"] = 1, ["valueData"] = "127.0.0.3" } };
                machine["registry"][@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + NetworkQueue]["Port"]["valueData"] = "IP_127.0.0.3";
                machine["printQueues"].First(queue => (string)queue["name"] == NetworkQueue)["portName"] = "IP_127.0.0.3";
            });

            AssertFixed(TestId.PortMismatch, new[] { DetectedProblemId.PortMismatchDetected }, new[] { FixActionId.AssignMatchingPrinterPort });
            // The fix puts the queue back on the WSD port of its discovered printer.
            Assert.Equal(WsdPort, (string)Queue(NetworkQueue)["portName"]);
        }

        [Fact]
        public void RunSingleTest_StandardOsQueue_IsNotSupported()
        {
            PsdrTestResponse response = Run(TestId.PrintSpooler, RequestType.DiagnoseAndFix, "Microsoft Print to PDF");

            Assert.Equal("Diagnostics is not suported for this print queue", response.DiagnoseInfo.Message);
            Assert.Equal(DiagnoseResult.NotStarted, response.DiagnoseInfo.Result);
        }

        [Fact]
        public void RunSingleTest_UnknownQueue_GivesInvalidPrintQueueName()
        {
            Assert.Equal(DiagnoseResult.InvalidPrintQueueName, Run(TestId.PrintSpooler, RequestType.Diagnose, "No Such Printer").DiagnoseInfo.Result);
        }

        [Fact]
        public void RunSingleTest_WithTheServiceDown_GivesDesktopExtensionNotRunning()
        {
            // The service endpoint is shared by every test, so it has to be started again whatever
            // happens.
            standIns.StopService();
            try
            {
                // Every test id must give the same result while the service is down, not just one.
                Assert.All(Enum.GetValues(typeof(TestId)).Cast<TestId>(),
                    testId => Assert.Equal(DiagnoseResult.DesktopExtensionNotRunning, Run(testId, RequestType.DiagnoseAndFix).DiagnoseInfo.Result));
            }
            finally
            {
                standIns.StartService();
            }
        }

        [Fact]
        public void RunMultipleTests_IdList_GivesOneResponseEachInOrder()
        {
            EditQueue(NetworkQueue, queue =>
            {
                queue["jobs"] = 3;
                queue["status"] = 0x1;
            });

            // Responses follow the order of IdList. DriverCheck finds nothing because the spooler
            // is running, while the other two tests find and fix their faults.
            IList<PsdrTestResponse> responses = doctor.RunMultipleTests(new PsdrGroupTestRequest
            {
                Id = GroupTestId.Print,
                IdList = new List<TestId> { TestId.PrintQueueErrors, TestId.DriverCheck, TestId.PrintJobStuckInQueue },
                PrintQueueName = NetworkQueue,
                Type = RequestType.DiagnoseAndFix
            });

            Assert.Equal(new[] { TestId.PrintQueueErrors, TestId.DriverCheck, TestId.PrintJobStuckInQueue }, responses.Select(response => response.Id));
            Assert.Equal(new[] { DiagnoseResult.ProblemFound, DiagnoseResult.NoProblemFound, DiagnoseResult.ProblemFound }, responses.Select(response => response.DiagnoseInfo.Result));
            Assert.Equal(0, (int)Queue(NetworkQueue)["jobs"]);
            Assert.Equal(0, (int)Queue(NetworkQueue)["status"]);
        }

        [Fact]
        public void RetrievePrintQueueName_NetworkAndUsbSerials_GiveTheirQueues()
        {
            PsdrRetrievePrintQueueNameResponse network = doctor.RetrievePrintQueueNamefromSerialNumber(standIns.Printers.Single(printer => printer.Address == "127.0.0.2").SerialNumber);
            PsdrRetrievePrintQueueNameResponse usb = doctor.RetrievePrintQueueNamefromSerialNumber(standIns.Printers.Single(printer => printer.UsbPort != 0).SerialNumber);

            Assert.Equal((RetrievePrintQueueNameResult.Success, NetworkQueue), (network.Result, network.PrintQueueName));
            Assert.Equal((RetrievePrintQueueNameResult.Success, UsbQueue), (usb.Result, usb.PrintQueueName));
        }

        [Fact]
        public void RetrievePrintQueueName_UsbSerialWithoutItsQueue_IsDetectedButNotMapped()
        {
            // Pointing the USB node's ContainerID elsewhere means the serial is still found, but
            // no queue maps to it.
            standIns.EditMachine(machine => machine["registry"][@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\VID_03F0&PID_1D17\TH1C2D3E4F"]["ContainerID"]["valueData"] = "{00000000-1111-2222-3333-444444444444}");

            PsdrRetrievePrintQueueNameResponse response = doctor.RetrievePrintQueueNamefromSerialNumber("TH1C2D3E4F");

            Assert.Equal((RetrievePrintQueueNameResult.DetectedbutQueueMappingFailed, (string)null), (response.Result, response.PrintQueueName));
        }

        [Fact]
        public void RetrievePrintQueueName_ShortSerial_IsInvalid()
        {
            // This is a prefix of the network printer's serial used below, too short to be
            // accepted.
            Assert.Equal(RetrievePrintQueueNameResult.InputSerialNumberInvalid, doctor.RetrievePrintQueueNamefromSerialNumber("CN0A1").Result);
        }

        [Fact]
        public void RunSingleTest_SerialNumberOnly_DiagnosesThatPrintersQueue()
        {
            EditQueue(NetworkQueue, queue => queue["jobs"] = 1);

            // No queue name is given, so the serial alone must lead to the network queue.
            PsdrTestResponse response = doctor.RunSingleTest(new PsdrTestRequest { Id = TestId.PrintJobStuckInQueue, SerialNumber = "CN0A1B2C3D", Type = RequestType.Diagnose });

            Assert.Equal(DetectedProblemId.JobsStuckInPrintQueue, response.DiagnoseInfo.DetectedProblemList.Single().ProblemId);
        }

        [Fact]
        public void Telemetry_FinishedDiagnose_WritesOneEventWhenOptedInAndNoneWhenOptedOut()
        {
            // Each event is one line of the outbox; the last line is parsed as JSON below.
            Func<int> events = () => File.Exists(CDMDataHandler.OutboxPath) ? File.ReadAllLines(CDMDataHandler.OutboxPath).Length : 0;
            // The outbox may already hold events from earlier tests, so only the growth is
            // counted.
            int before = events();
            // While opted out, a full pass over every test must write nothing.
            doctor.Initialize(false, "diagnostics-tests", 1, new List<string> { "OfficeJet Pro 9010" });
            RunEveryTest();
            Assert.Equal(before, events());

            // Once opted in, the same pass writes exactly one event, carrying the appInstanceId
            // passed here.
            doctor.Initialize(true, "diagnostics-tests", 1, new List<string> { "OfficeJet Pro 9010" });
            RunEveryTest();

            Assert.Equal(before + 1, events());
            JObject diagnoseEvent = JObject.Parse(File.ReadAllLines(CDMDataHandler.OutboxPath).Last());
            Assert.Equal("diagnostics-tests", (string)diagnoseEvent["app"]["appInstanceId"]);
            Assert.Equal(NetworkQueue, (string)diagnoseEvent["printQueueData"][0]["friendlyName"]);
            Assert.Equal("Running", (string)diagnoseEvent["printSubSystem"][0]["spoolerState"]);
            // The event lists every test id by name, in the enum order RunEveryTest uses.
            Assert.Equal(Enum.GetNames(typeof(TestId)), diagnoseEvent["diagnoseData"].Select(test => (string)test["issueId"]));
        }

        /// <summary>
        /// Diagnoses only, once per test id, in enum order.
        /// </summary>
        private void RunEveryTest()
        {
            foreach (TestId testId in Enum.GetValues(typeof(TestId)))
            {
                Run(testId, RequestType.Diagnose);
            }
        }

        /// <summary>
        /// Without a queue name, the network queue is used.
        /// </summary>
        private PsdrTestResponse Run(TestId testId, RequestType type, string printQueueName = NetworkQueue)
        {
            return doctor.RunSingleTest(new PsdrTestRequest { Id = testId, PrintQueueName = printQueueName, Type = type });
        }

        /// <summary>
        /// Diagnoses and fixes: the problems found and the actions taken (all successful) are the
        /// given ones, and a second diagnosis finds nothing.
        /// </summary>
        private PsdrTestResponse AssertFixed(TestId testId, DetectedProblemId[] problems, FixActionId[] actions)
        {
            PsdrTestResponse response = Run(testId, RequestType.DiagnoseAndFix);

            Assert.Equal(problems, response.DiagnoseInfo.DetectedProblemList.Select(problem => problem.ProblemId));
            Assert.Equal(actions, response.FixInfo.AttemptedFixActionList.Select(action => action.ActionId));
            Assert.All(response.FixInfo.AttemptedFixActionList, action => Assert.Equal(FixActionStatus.SUCCESS, action.Status));
            Assert.Equal(FixResult.Success, response.FixInfo.Result);
            Assert.Equal(DiagnoseResult.NoProblemFound, Run(testId, RequestType.Diagnose).DiagnoseInfo.Result);
            return response;
        }

        private JObject Queue(string name)
        {
            return (JObject)standIns.Machine["printQueues"].First(queue => (string)queue["name"] == name);
        }

        private void EditQueue(string name, Action<JObject> edit)
        {
            // First throws InvalidOperationException when no queue has that name.
            standIns.EditMachine(machine => edit((JObject)machine["printQueues"].First(queue => (string)queue["name"] == name)));
        }
    }
}
