// Stands in for: the printers on the network, as a program: `dotnet run --project stubs/Network` with PSDR_NETWORK set to
// a working copy of stubs/network.json; runs until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Stubs.Network
{
    public static class Program
    {
        public static int Main()
        {
            string path = Environment.GetEnvironmentVariable("PSDR_NETWORK");
            if (string.IsNullOrEmpty(path))
            {
                Console.Error.WriteLine("Set PSDR_NETWORK to the path of a working copy of stubs/network.json.");
                return 2;
            }

            var standIn = new NetworkStandIn(path);
            standIn.Start();
            Console.WriteLine("Printer stand-in running on the addresses in " + path + "; Ctrl+C stops it.");

            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            {
                stop.Wait();
            }

            standIn.Stop();
            return 0;
        }
    }
}
