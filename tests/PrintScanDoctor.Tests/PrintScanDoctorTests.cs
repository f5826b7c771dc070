using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The entry class's version, service and logging calls, on the stand-ins.
    /// </summary>
    [Collection("stand-ins")]
    public class PrintScanDoctorTests
    {
        private readonly StandIns standIns;

        /// <summary>
        /// Reset runs before each test, so a stopped service or changed machine data doesn't carry
        /// over.
        /// </summary>
        public PrintScanDoctorTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Reset();
        }

        [Fact]
        public void GetVersion_IsTheLibraryVersion()
        {
            // The version is pinned here and must change along with the library's version.
            Assert.Equal("5.3.128", Ixvevo.PrintScanDoctor.PrintScanDoctor.GetVersion());
        }

        [Fact]
        public void ServiceCalls_AnswerFromTheRunningService()
        {
            Assert.True(Ixvevo.PrintScanDoctor.PrintScanDoctor.IsPsdrServiceRunning());
            Assert.Equal((string)standIns.Machine["serviceVersion"], Ixvevo.PrintScanDoctor.PrintScanDoctor.GetNTServiceVersion());
        }

        [Fact]
        public void ServiceCalls_WithTheServiceDown_GiveNotRunningAndNoVersion()
        {
            // The finally block restarts the service even when an assertion fails, so later tests
            // see it running.
            standIns.StopService();
            try
            {
                Assert.False(Ixvevo.PrintScanDoctor.PrintScanDoctor.IsPsdrServiceRunning());
                Assert.Equal(string.Empty, Ixvevo.PrintScanDoctor.PrintScanDoctor.GetNTServiceVersion());
            }
            finally
            {
                standIns.StartService();
            }
        }

        [Fact]
        public void CanRunDiagnostics_OnWindows10()
        {
            Assert.True(new Ixvevo.PrintScanDoctor.PrintScanDoctor().CanRunDiagnostics());
        }

        [Fact]
        public void EnableVerbosity_WritesEntryLinesOnlyWhenEnabled()
        {
            string logPath = Path.Combine(Path.GetTempPath(), "Ixvevo.PrintScanDoctor.log");
            Func<int> entryLines = () => File.Exists(logPath) ? File.ReadLines(logPath).Count(line => line.Contains(".GetInstalledPrintQueues: ") && line.Contains("Entry")) : 0;
            try
            {
                // Verbosity starts off to take a baseline, and counts are compared relative to it
                // because the log file persists.
                Ixvevo.PrintScanDoctor.PrintScanDoctor.EnableVerbosity(false);
                int before = entryLines();
                Ixvevo.PrintScanDoctor.PrintScanDoctor.GetInstalledPrintQueues();
                Assert.Equal(before, entryLines());

                Ixvevo.PrintScanDoctor.PrintScanDoctor.EnableVerbosity(true);
                Ixvevo.PrintScanDoctor.PrintScanDoctor.GetInstalledPrintQueues();
                Assert.Equal(before + 1, entryLines());
            }
            finally
            {
                // Verbosity is turned off again so later tests log as before.
                Ixvevo.PrintScanDoctor.PrintScanDoctor.EnableVerbosity(false);
            }
        }
    }
}
