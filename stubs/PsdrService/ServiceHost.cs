// Stand-in for the elevated service behind the RPC endpoint "HPPrintScanDoctorSvcRpcEndpoint": it
// listens on the local named pipe of that name and carries out each command on the stand-in PC file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// One command of a service: reads the request JSON, acts on the stand-in PC and returns the
    /// result, or throws ServiceFault. It sets changed when the PC must be written back.
    /// </summary>
    public delegate JToken CommandHandler(JObject machine, string requestJson, ref bool changed);

    /// <summary>
    /// The pipe server: one connection per call, one request line in, one reply line out. Commands
    /// run one at a time, so each sees the PC as the previous one left it. Once a command leaves the
    /// service uninstalled, that reply is the last: it stops listening.
    /// </summary>
    public class ServiceHost
    {
        public const string EndpointName = "HPPrintScanDoctorSvcRpcEndpoint";

        private readonly MachineFile machineFile;
        private readonly Dictionary<string, (Dictionary<uint, CommandHandler> Commands, int FunctionNotFound, int InternalError)> services =
            new Dictionary<string, (Dictionary<uint, CommandHandler>, int, int)>();
        private readonly object commandLock = new object();
        private CancellationTokenSource stopping;
        private Task listening;

        public ServiceHost(string machinePath)
        {
            machineFile = new MachineFile(machinePath);
            RegistryService.Register(this);
            PrintService.Register(this);
            TaskService.Register(this);
            DeviceService.Register(this);
            NTService.Register(this);
        }

        /// <summary>
        /// Adds a service's commands; an unknown command of that service is answered with its
        /// function-not-found code, a command that breaks with its internal-error code.
        /// </summary>
        public void AddService(string serviceName, Dictionary<uint, CommandHandler> commands, int functionNotFoundCode, int internalErrorCode)
        {
            services[serviceName] = (commands, functionNotFoundCode, internalErrorCode);
        }

        public void Start()
        {
            stopping = new CancellationTokenSource();
            NamedPipeServerStream first = CreatePipe();
            listening = Task.Run(() => ListenAsync(first, stopping.Token));
        }

        public void Stop()
        {
            stopping.Cancel();
            try
            {
                listening.Wait();
            }
            catch (AggregateException)
            {
            }
        }

        private static NamedPipeServerStream CreatePipe()
        {
            return new NamedPipeServerStream(EndpointName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private async Task ListenAsync(NamedPipeServerStream pipe, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                NamedPipeServerStream connected = pipe;
                pipe = CreatePipe();
                _ = Task.Run(() => Serve(connected));
            }
            pipe.Dispose();
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
                    StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                    string line = reader.ReadLine();
                    if (line != null)
                    {
                        writer.WriteLine(Execute(JObject.Parse(line)).ToString(Formatting.None));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private JObject Execute(JObject call)
        {
            string serviceName = (string)call["service"];
            uint command = (uint)call["command"];
            if (!services.TryGetValue(serviceName, out var service))
            {
                return new JObject { ["errorCode"] = 1, ["errorMessage"] = $"no service {serviceName}" };
            }
            if (!service.Commands.TryGetValue(command, out CommandHandler handler))
            {
                return new JObject { ["errorCode"] = service.FunctionNotFound, ["errorMessage"] = $"command {command}" };
            }
            lock (commandLock)
            {
                JObject machine = null;
                bool changed = false;
                try
                {
                    machine = machineFile.Load();
                    JToken result = handler(machine, (string)call["request"], ref changed);
                    if (changed)
                    {
                        machineFile.Save(machine);
                    }
                    if ((bool?)machine["serviceUninstalled"] == true)
                    {
                        stopping.Cancel();
                    }
                    return new JObject { ["result"] = (result ?? JValue.CreateNull()).ToString(Formatting.None) };
                }
                catch (ServiceFault fault)
                {
                    // A code that reports success after a change (HpHsaSuccess) keeps the change.
                    if (changed)
                    {
                        machineFile.Save(machine);
                    }
                    return new JObject { ["errorCode"] = fault.Code, ["errorMessage"] = fault.Message };
                }
                catch (Exception e)
                {
                    return new JObject { ["errorCode"] = service.InternalError, ["errorMessage"] = e.Message };
                }
            }
        }
    }
}
