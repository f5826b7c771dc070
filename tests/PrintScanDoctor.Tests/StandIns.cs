using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using PsdrService;
using Stubs.Network;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// The stand-ins every test shares, served in this process: the service stand-in on a working
    /// copy of the stand-in PC (PSDR_MACHINE), the printers on a working copy of the network file
    /// (PSDR_NETWORK).
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        /// <summary>
        /// Resolved once per process.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();

        public string MachinePath { get; } = Path.Combine(Path.GetTempPath(), $"psdr-machine-{Guid.NewGuid():N}.json");

        public string NetworkPath { get; } = Path.Combine(Path.GetTempPath(), $"psdr-network-{Guid.NewGuid():N}.json");

        private ServiceHost service;
        private readonly NetworkStandIn network;

        public StandIns()
        {
            // The two paths get a new GUID per fixture, so separate runs never share files.
            Environment.SetEnvironmentVariable("PSDR_MACHINE", MachinePath);
            Environment.SetEnvironmentVariable("PSDR_NETWORK", NetworkPath);
            // Reset must come before StartService so the service opens an existing file.
            Reset();
            StartService();
            network = new NetworkStandIn(NetworkPath);
            network.Start();
        }

        /// <summary>
        /// Puts the stand-in PC and the printers back as the tracked files have them.
        /// </summary>
        public void Reset()
        {
            File.Copy(Path.Combine(RepoRoot, "stubs", "machine.json"), MachinePath, true);
            File.Copy(Path.Combine(RepoRoot, "stubs", "network.json"), NetworkPath, true);
        }

        public List<NetworkPrinter> Printers => NetworkFile.Load(NetworkPath).Printers;

        /// <summary>
        /// Each access parses a new copy; changes to it are only saved through EditMachine.
        /// </summary>
        public JObject Machine => JObject.Parse(File.ReadAllText(MachinePath));

        /// <summary>
        /// This reads, edits and rewrites the whole file with no lock, so the service must not be
        /// writing at the same time.
        /// </summary>
        public void EditMachine(Action<JObject> edit)
        {
            JObject machine = Machine;
            edit(machine);
            File.WriteAllText(MachinePath, machine.ToString());
        }

        public void EditNetwork(Action<JObject> edit)
        {
            JObject network = JObject.Parse(File.ReadAllText(NetworkPath));
            edit(network);
            File.WriteAllText(NetworkPath, network.ToString());
        }

        public void StartService()
        {
            // Each start makes a new host on the same path; this is what lets tests stop and
            // restart the service.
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
            network.Stop();
            File.Delete(MachinePath);
            File.Delete(NetworkPath);
        }

        private static string FindRepoRoot()
        {
            DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the output folder to the first folder holding the .sln. If no ancestor
            // holds it, Parent becomes null and the loop throws a NullReferenceException.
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
