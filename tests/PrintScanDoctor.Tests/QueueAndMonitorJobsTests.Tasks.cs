using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Xunit;
using Doctor = Ixvevo.PrintScanDoctor.PrintScanDoctor;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The monitor, scheduled-task, Wi-Fi and app jobs, on the stand-ins.
    /// </summary>
    public partial class QueueAndMonitorJobsTests
    {
        private const string MonitorFolder = @"HP\HP Print Scan Doctor";
        private const string HpsaFolder = @"HP\HP PSDr";

        /// <summary>
        /// Reads the machine file fresh on each call, so it sees what the service has just written.
        /// The folder match ignores case, and names come back in file order, which ordered
        /// Assert.Equal calls rely on.
        /// </summary>
        private List<string> TasksIn(string folder) => standIns.Machine["tasks"]
            .Where(task => string.Equals((string)task["folder"], folder, StringComparison.OrdinalIgnoreCase))
            .Select(task => (string)task["name"]).ToList();

        [Fact]
        public void DeployMonitorBinaries_TheServiceRecordsTheFolder()
        {
            Assert.Equal(PsdrDeployMonitorBinariesResult.Success, new Doctor().DeployMonitorBinaries().Result);
            Assert.Equal(@"C:\Program Files (x86)\HP\HP Support Framework\Modules\PSDR", (string)standIns.Machine["monitorBinariesFolder"]);
        }

        [Fact]
        public void RegisterAndUnregisterMonitorService_ThenAgain_GiveAlreadyRegisteredAndAlreadyUnregistered()
        {
            Doctor doctor = new Doctor();
            // After Reset no monitor runs, so the later true can only come from
            // RegisterMonitorService.
            Assert.False(Doctor.IsPsdrMonitorServiceRunning());

            Assert.Equal(PsdrRegisterMonitorResult.Success, doctor.RegisterMonitorService().Result);
            Assert.Contains("Printer Health Monitor Logon", TasksIn(MonitorFolder));
            Assert.True(Doctor.IsPsdrMonitorServiceRunning());
            // A second register is not an error; it gives its own result. The same holds for the
            // second unregister below.
            Assert.Equal(PsdrRegisterMonitorResult.AlreadyRegistered, doctor.RegisterMonitorService().Result);

            Assert.Equal(PsdrUnregisterMonitorResult.Success, doctor.UnregisterMonitorService().Result);
            Assert.Empty(TasksIn(MonitorFolder));
            // Unregister must already have removed every task in the folder, or this would not be
            // AlreadyUnregistered.
            Assert.Equal(PsdrUnregisterMonitorResult.AlreadyUnregistered, doctor.UnregisterMonitorService().Result);
        }

        [Fact]
        public void RegisterAndUnregisterHPSAMonitorService_UseTheirOwnFolder()
        {
            Doctor doctor = new Doctor();
            Assert.Equal(PsdrRegisterMonitorResult.Success, doctor.RegisterHPSAMonitorService().Result);
            // Assert.Equal compares sequences in order, so the two tasks must appear in the file
            // in this order.
            Assert.Equal(new[] { "HP PSDr Printer Health Monitor", "HP PSDr Printer Health Monitor Logon" }, TasksIn(HpsaFolder));

            Assert.Equal(PsdrUnregisterMonitorResult.Success, doctor.UnregisterHPSAMonitorService().Result);
            Assert.Empty(TasksIn(HpsaFolder));
        }

        [Fact]
        public void DisableAndEnableHPSAMonitorService_ChangeTheTaskState_ThenAgainGiveAlready()
        {
            Doctor doctor = new Doctor();
            // The register result is not checked here; the status asserts below fail if it did not
            // succeed.
            doctor.RegisterHPSAMonitorService();
            Assert.Equal(PsdrHPSATaskStatusResult.TaskReady, doctor.GetHPSATaskStatus().Result);

            Assert.Equal(PsdrHPSATaskStatusResult.Success, doctor.DisableHPSAMonitorService().Result);
            Assert.Equal(PsdrHPSATaskStatusResult.TaskDisabled, doctor.GetHPSATaskStatus().Result);
            Assert.Equal(PsdrHPSATaskStatusResult.TaskAlreadyDisabled, doctor.DisableHPSAMonitorService().Result);

            Assert.Equal(PsdrHPSATaskStatusResult.Success, doctor.EnableHPSAMonitorService().Result);
            Assert.Equal(PsdrHPSATaskStatusResult.TaskReady, doctor.GetHPSATaskStatus().Result);
            Assert.Equal(PsdrHPSATaskStatusResult.TaskAlreadyEnabled, doctor.EnableHPSAMonitorService().Result);
        }

        [Fact]
        public void CreateOrUpdateScheduledTask_TwoTasks_AreCreatedInTheDefaultFolder()
        {
            // Neither entry names a folder, so both go to MonitorFolder. Only the second sets
            // wakeToRun, to -1, and both still give Success.
            string taskList = @"{""taskList"":[
                {""taskName"":""Queue Check"",""operationOnTask"":0,""execActionPath"":""C:\\Tools\\QueueCheck.exe""},
                {""taskName"":""Log Cleanup"",""operationOnTask"":0,""execActionPath"":""C:\\Tools\\LogCleanup.exe"",""wakeToRun"":-1}]}";

            List<PsdrCreateOrUpdateTaskResponse> responses = new Doctor().CreateOrUpdateScheduledTask(taskList);

            Assert.Equal(new[] { "Queue Check", "Log Cleanup" }, responses.Select(response => response.TaskName));
            Assert.All(responses, response => Assert.Equal(PsdrCreateOrUpdateTaskResult.Success, response.Result));
            Assert.Contains("Queue Check", TasksIn(MonitorFolder));
            Assert.Contains("Log Cleanup", TasksIn(MonitorFolder));
        }

        [Fact]
        public void CreateOrUpdateScheduledTask_UnreadableTaskList_GivesOneInternalErrorOrNull()
        {
            Doctor doctor = new Doctor();
            // Truncated JSON gives one response with InternalError and an empty name instead of
            // throwing. A null taskList gives null instead, so callers must handle both shapes.
            PsdrCreateOrUpdateTaskResponse unparsable = Assert.Single(doctor.CreateOrUpdateScheduledTask("{\"taskList\":["));
            Assert.Equal(PsdrCreateOrUpdateTaskResult.InternalError, unparsable.Result);
            Assert.Equal("", unparsable.TaskName);

            Assert.Null(doctor.CreateOrUpdateScheduledTask("{\"taskList\":null}"));
        }

        [Fact]
        public void GetTaskProperties_GivesLastRunAndRegisteredDates_AndTaskDoesNotExistForAnUnknownTask()
        {
            Doctor doctor = new Doctor();
            doctor.RegisterMonitorService();
            // The last-run date is edited in the file after registering and must come back as the
            // same text, unparsed.
            standIns.EditMachine(machine => machine["tasks"].First(task => (string)task["name"] == "Printer Health Monitor")["lastRunTime"] = "12/01/2026");

            PsdrGetTaskPropertiesResponse response = doctor.GetTaskProperties("Printer Health Monitor");
            Assert.Equal(PsdrGetTaskPropertiesResult.Success, response.Result);
            Assert.Equal("12/01/2026", response.TaskProperties.LastRunTime);
            // The registered date is today's date, formatted dd/MM/yyyy with the invariant
            // culture.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), response.TaskProperties.RegisteredDateTime);

            Assert.Equal(PsdrGetTaskPropertiesResult.TaskDoesNotExist, doctor.GetTaskProperties("No Such Task").Result);
        }

        [Fact]
        public void UnInstallNTServiceAndMonitor_DeletesTheRoamQueueAndMonitorTasks_AndTellsTheService()
        {
            Doctor doctor = new Doctor();
            doctor.DeployMonitorBinaries();
            doctor.RegisterMonitorService();

            try
            {
                // The return value is not checked; only the effects on the machine file are.
                doctor.UnInstallNTServiceAndMonitor();

                Assert.DoesNotContain(RoamQueue, MachineQueues);
                Assert.Empty(TasksIn(MonitorFolder));
                // DeployMonitorBinaries had set this folder, so null shows the uninstall cleared
                // it.
                Assert.Null(standIns.Machine["monitorBinariesFolder"]);
                Assert.True((bool)standIns.Machine["serviceUninstalled"]);
            }
            finally
            {
                // The uninstalled service no longer listens: the next tests get it back.
                standIns.Reset();
                standIns.StartService();
            }
        }

        [Fact]
        public void SetWifiNetworkCategory_ChangesTheCategoryGetWifiNetworkCategoryReads()
        {
            Doctor doctor = new Doctor();
            // Private is the category the tracked machine file starts with; Public must then
            // survive into a new read.
            Assert.Equal(PsdrWifiNetworkCategory.Private, doctor.GetWifiNetworkCategory().Category);

            Assert.Equal(PsdrNetworkCategoryResult.Success, doctor.SetWifiNetworkCategory(PsdrWifiNetworkCategory.Public).Result);

            PsdrGetNwCategoryResponse response = doctor.GetWifiNetworkCategory();
            Assert.Equal(PsdrNetworkCategoryResult.Success, response.Result);
            Assert.Equal(PsdrWifiNetworkCategory.Public, response.Category);
        }

        [Fact]
        public void GetWirelessPassphrase_GivesThePassphrase()
        {
            PsdrGetWiFiPassphraseResponse response = new Doctor().GetWirelessPassphrase();
            Assert.Equal(PsdrGetWirelessPassphraseResult.Success, response.Result);
            // Compared with the file's own value, not a literal, so the test follows whatever
            // passphrase the file holds.
            Assert.Equal((string)standIns.Machine["wifi"]["passphrase"], response.PassPhrase);
        }

        [Fact]
        public void GetWirelessPassphrase_NotConnected_GivesWirelessNetworkNotConnected()
        {
            // The edit is written before the Doctor call, so the call sees the disconnected state.
            standIns.EditMachine(machine => machine["wifi"]["connected"] = false);
            Assert.Equal(PsdrGetWirelessPassphraseResult.WirelessNetworkNotConnected, new Doctor().GetWirelessPassphrase().Result);
        }

        [Fact]
        public void IsAppInstalled_TrueForAnInstalledFamilyName_FalseForAnother()
        {
            Doctor doctor = new Doctor();
            Assert.Equal(PsdrBoolResult.True, doctor.IsAppInstalled((string)standIns.Machine["apps"][0]));
            // A family name missing from "apps" gives False, not an error.
            Assert.Equal(PsdrBoolResult.False, doctor.IsAppInstalled("Contoso.NotInstalled_0a1b2c3d4e5f6"));
        }
    }
}
