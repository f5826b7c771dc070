// Stand-in for the elevated service behind the RPC endpoint: its device service ("DeviceService"),
// reading and enabling the PnP device nodes of the stand-in PC's "devices" the way Device Manager
// would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvevo.Bridge.Client.SDKs.DeviceSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// A node is { "id" (instance id), "name", "class", "hardwareIds", "containerId", "enabled",
    /// "problemCode" (CM_PROB_*, 0 none) }; a disabled node has problem 22 (CM_PROB_DISABLED). A
    /// request names a class and an instance or hardware id, where * matches any text. The reply's
    /// resultStatus is 0 (pass) or 2 (failed: no such node).
    /// </summary>
    public static class DeviceService
    {
        /// <summary>
        /// The library's DeviceServiceCommands ids (internal to it).
        /// </summary>
        private const uint EnableCommand = 1 << 2;
        private const uint StatusCommand = 1 << 3;

        private const int Pass = 0;
        private const int Failed = 2;
        private const int ProblemDisabled = 22;
        /// <summary>
        /// DN_DRIVER_LOADED | DN_STARTED | DN_DISABLEABLE | DN_NT_ENUMERATOR | DN_NT_DRIVER, and
        /// with a problem DN_HAS_PROBLEM in place of the loaded and started bits.
        /// </summary>
        private const int StatusWorking = 0x0180200A;
        private const int StatusProblem = 0x01802400;

        public static void Register(ServiceHost host)
        {
            host.AddService("DeviceService", new Dictionary<uint, CommandHandler>
            {
                [StatusCommand] = Status,
                [EnableCommand] = Enable
            }, PsdrServiceErrors.FunctionNotFoundError, PsdrServiceErrors.InternalError);
        }

        private static List<JObject> Matching(JObject machine, string requestJson)
        {
            JObject request = JObject.Parse(requestJson);
            string deviceClass = (string)request[DeviceSDKConstants.DeviceClassJsonName];
            Regex pattern = new Regex("^" + Regex.Escape((string)request[DeviceSDKConstants.DeviceIdJsonName] ?? string.Empty).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            return PrintService.List(machine, "devices").Children<JObject>()
                .Where(node => string.Equals((string)node["class"], deviceClass, StringComparison.OrdinalIgnoreCase)
                    && new[] { (string)node["id"] }.Concat((node["hardwareIds"] ?? new JArray()).Select(id => (string)id)).Any(id => id != null && pattern.IsMatch(id)))
                .ToList();
        }

        private static string Name(JObject node)
        {
            return (string)node["name"] ?? (string)node["id"];
        }

        private static JObject Reply(List<JObject> nodes, IEnumerable<string> lines)
        {
            return new JObject
            {
                [DeviceSDKConstants.ResultStatusJsonName] = nodes.Count == 0 ? Failed : Pass,
                [DeviceSDKConstants.ResultStringsJsonName] = new JArray(lines)
            };
        }

        private static JToken Status(JObject machine, string requestJson, ref bool changed)
        {
            List<JObject> nodes = Matching(machine, requestJson);
            return Reply(nodes, nodes.SelectMany(node =>
            {
                int problem = (bool?)node["enabled"] == false ? ProblemDisabled : (int?)node["problemCode"] ?? 0;
                return new[] { $"{Name(node)}: {node["id"]}", $"Status: {(problem == 0 ? StatusWorking : StatusProblem)}, Problem: {problem}" };
            }));
        }

        private static JToken Enable(JObject machine, string requestJson, ref bool changed)
        {
            List<JObject> nodes = Matching(machine, requestJson);
            foreach (JObject node in nodes)
            {
                node["enabled"] = true;
                if ((int?)node["problemCode"] == ProblemDisabled)
                {
                    node["problemCode"] = 0;
                }
            }
            changed = nodes.Count > 0;
            return Reply(nodes, nodes.Select(node => $"{Name(node)}: Enabled"));
        }
    }
}
