// Stand-in for the elevated service behind the RPC endpoint: the console program that serves it
// until it is stopped. The stand-in PC file is named by PSDR_MACHINE.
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
