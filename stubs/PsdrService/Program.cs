// Stand-in for the elevated service behind the RPC endpoint: the console program that serves it
// until it is stopped. The stand-in PC file is named by PSDR_MACHINE; on a PC where the service is
// uninstalled it doesn't start.
using System;
using System.Threading;

namespace PsdrService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string machinePath = Environment.GetEnvironmentVariable("PSDR_MACHINE");
            if (string.IsNullOrEmpty(machinePath))
            {
                Console.Error.WriteLine("PSDR_MACHINE must name the stand-in PC file");
                return 2;
            }
            if ((bool?)new MachineFile(machinePath).Load()["serviceUninstalled"] == true)
            {
                Console.WriteLine($"not listening: the service is uninstalled on {machinePath}");
                return 1;
            }
            ServiceHost host = new ServiceHost(machinePath);
            host.Start();
            Console.WriteLine($"listening on {ServiceHost.EndpointName}");
            using (ManualResetEventSlim stopped = new ManualResetEventSlim())
            {
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopped.Set();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
                stopped.Wait();
            }
            host.Stop();
            return 0;
        }
    }
}
