// Stand-in for the elevated service behind the RPC endpoint: its NT-service service
// ("WindowsNTService"), acting on the stand-in PC's "services".
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// "services" is { "&lt;service name&gt;": { "state" (SERVICE_STATE, 4 running),
    /// "startupType" (2 automatic, 3 manual, 4 disabled) } }; names compare without regard to case.
    /// </summary>
    public static class NTService
    {
        private const int Running = 4;
        private const int Disabled = 4;

        public static void Register(ServiceHost host)
        {
            host.AddService("WindowsNTService", new Dictionary<uint, CommandHandler>
            {
                [(uint)WindowsNTServiceCommands.GetNTServiceStatus] = (JObject machine, string requestJson, ref bool changed) => Service(machine, requestJson)["state"],
                [(uint)WindowsNTServiceCommands.GetNTServiceStartupType] = (JObject machine, string requestJson, ref bool changed) => Service(machine, requestJson)["startupType"],
                [(uint)WindowsNTServiceCommands.SetNTServiceStartupType] = SetStartupType,
                [(uint)WindowsNTServiceCommands.StartNTService] = Start
            }, WindowsNTServiceErrors.FunctionNotFoundError, WindowsNTServiceErrors.InternalError);
        }

        private static JObject Service(JObject machine, string requestJson)
        {
            string name = (string)JObject.Parse(requestJson)[NTSDKConstants.ServiceNameJsonName];
            JProperty service = (machine["services"] as JObject)?.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return service?.Value as JObject ?? throw new ServiceFault(WindowsNTServiceErrors.ServiceNotFoundError, name);
        }

        private static JToken SetStartupType(JObject machine, string requestJson, ref bool changed)
        {
            Service(machine, requestJson)["startupType"] = JObject.Parse(requestJson)[NTSDKConstants.ServiceStartupTypeJsonName];
            changed = true;
            return true;
        }

        private static JToken Start(JObject machine, string requestJson, ref bool changed)
        {
            JObject service = Service(machine, requestJson);
            if ((int)service["startupType"] == Disabled)
            {
                throw new ServiceFault(WindowsNTServiceErrors.InternalError, $"service {JObject.Parse(requestJson)[NTSDKConstants.ServiceNameJsonName]} is disabled");
            }
            // The state becomes running at once in this stub, unlike Windows, where a started
            // service passes through start pending first.
            service["state"] = Running;
            changed = true;
            return true;
        }
    }
}
