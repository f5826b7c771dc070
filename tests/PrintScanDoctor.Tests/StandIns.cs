using System;
using System.IO;
using Newtonsoft.Json.Linq;
using PsdrService;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The stand-ins every test shares: a working copy of the stand-in PC (PSDR_MACHINE) and the
    /// service stand-in serving it in this process.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();

        public string MachinePath { get; } = Path.Combine(Path.GetTempPath(), $"psdr-machine-{Guid.NewGuid():N}.json");

        private ServiceHost service;

        public StandIns()
        {
            Environment.SetEnvironmentVariable("PSDR_MACHINE", MachinePath);
            Reset();
            StartService();
        }

        /// <summary>
        /// Puts the stand-in PC back as the tracked file has it.
        /// </summary>
        public void Reset()
        {
            File.Copy(Path.Combine(RepoRoot, "stubs", "machine.json"), MachinePath, true);
        }

        public JObject Machine => JObject.Parse(File.ReadAllText(MachinePath));

        public void EditMachine(Action<JObject> edit)
        {
            JObject machine = Machine;
            edit(machine);
            File.WriteAllText(MachinePath, machine.ToString());
        }

        public void StartService()
        {
            service = new ServiceHost(MachinePath);
            service.Start();
        }

        public void StopService()
        {
            service.Stop();
        }

        public void Dispose()
        {
            StopService();
            File.Delete(MachinePath);
        }

        private static string FindRepoRoot()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "PrintScanDoctor.sln")))
            {
                directory = directory.Parent;
            }
            return directory.FullName;
        }
    }

    [CollectionDefinition("stand-ins")]
    public sealed class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
