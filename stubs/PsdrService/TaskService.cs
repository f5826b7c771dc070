// Stand-in for the elevated service behind the RPC endpoint: its task-scheduler and monitor commands
// (part of "PrintService") and its HP service ("HPService", the HPServiceCommands ids), acting on the
// stand-in PC's "tasks", "monitorBinariesFolder" and "serviceUninstalled".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// A task is { "folder", "name", "state" (Windows TASK_STATE: 1 disabled, 3 ready, 4 running),
    /// "registeredTime", "lastRunTime" (dd/MM/yyyy, "" before the first run), "definition" (the
    /// request that made it) }. A task is found by its taskUri, else by folder and name; paths
    /// compare without regard to case. A folder exists while it holds tasks, and is deleted only
    /// once it holds none.
    /// </summary>
    public static class TaskService
    {
        /// <summary>
        /// The HPSA monitor's folder: the create that completes its pair of tasks and the removal of
        /// the folder are answered with HpHsaSuccess.
        /// </summary>
        private const string HpsaFolder = @"HP\HP PSDr";
        private static readonly string[] MonitorFolders = { @"HP\HP Print Scan Doctor", HpsaFolder };

        private const int StateDisabled = 1;
        private const int StateReady = 3;

        public static void Register(ServiceHost host)
        {
            host.AddService("HPService", new Dictionary<uint, CommandHandler>
            {
                [(uint)HPServiceCommands.UnInstallNTServiceAndMonitor] = UnInstallServiceAndMonitor
            }, PsdrServiceErrors.FunctionNotFoundError, PsdrServiceErrors.InternalError);
        }

        public static void AddCommands(Dictionary<uint, CommandHandler> commands)
        {
            commands[(uint)PrintCommands.CreateOrUpdateTask] = CreateOrUpdateTask;
            commands[(uint)PrintCommands.UnRegisterTask] = (JObject machine, string requestJson, ref bool changed) => Unregister(machine, JObject.Parse(requestJson), ref changed);
            commands[(uint)PrintCommands.GetTaskProperties] = (JObject machine, string requestJson, ref bool changed) => Properties(machine, JObject.Parse(requestJson));
            commands[(uint)PrintCommands.GetHPSATaskStatus] = (JObject machine, string requestJson, ref bool changed) => ExistingTask(machine, JObject.Parse(requestJson))["state"];
            commands[(uint)PrintCommands.IsMonitorServiceRunning] = IsMonitorRunning;
            commands[(uint)PrintCommands.DeleteTaskFolder] = DeleteFolder;
            commands[(uint)PrintCommands.DeployMonitorBinaries] = DeployMonitorBinaries;
        }

        private static string TaskPath(JObject request)
        {
            string uri = (string)request[PsdrSDKConstants.TaskUriJsonName];
            if (string.IsNullOrEmpty(uri))
            {
                uri = request[PsdrSDKConstants.TaskFolderHierarchyJsonName] + "\\" + request[PsdrSDKConstants.TaskNameJsonName];
            }
            return uri.Trim('\\');
        }

        private static JObject FindTask(JObject machine, string path)
        {
            return PrintService.List(machine, "tasks").Children<JObject>()
                .FirstOrDefault(task => string.Equals((task["folder"] + "\\" + task["name"]).Trim('\\'), path, StringComparison.OrdinalIgnoreCase));
        }

        private static JObject ExistingTask(JObject machine, JObject request)
        {
            string path = TaskPath(request);
            return FindTask(machine, path) ?? throw new ServiceFault(PsdrServiceErrors.TaskDoesNotExist, path);
        }

        private static bool InFolder(JToken task, string folder)
        {
            string taskFolder = (string)task["folder"];
            return string.Equals(taskFolder, folder, StringComparison.OrdinalIgnoreCase) || taskFolder.StartsWith(folder + "\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// operationOnTask: 0 create, 1 update, 2 enable, 3 disable, 4 unregister, 5 properties.
        /// </summary>
        private static JToken CreateOrUpdateTask(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            int operation = (int?)request[PsdrSDKConstants.OperationOnTaskJsonName] ?? -1;
            switch (operation)
            {
                case 0:
                    return Create(machine, request, ref changed);
                case 1:
                    ((JObject)ExistingTask(machine, request)["definition"]).Merge(request);
                    changed = true;
                    return true;
                case 2:
                case 3:
                    return Enable(machine, request, operation == 2, ref changed);
                case 4:
                    return Unregister(machine, request, ref changed);
                case 5:
                    return Properties(machine, request);
                default:
                    throw new ServiceFault(PsdrServiceErrors.InternalError, $"operationOnTask {operation}");
            }
        }

        private static JToken Create(JObject machine, JObject request, ref bool changed)
        {
            string path = TaskPath(request);
            if (FindTask(machine, path) != null)
            {
                throw new ServiceFault(PsdrServiceErrors.TaskAlreadyExist, path);
            }
            int split = path.LastIndexOf('\\');
            string folder = split < 0 ? string.Empty : path.Substring(0, split);
            JArray tasks = PrintService.List(machine, "tasks");
            tasks.Add(new JObject
            {
                ["folder"] = folder,
                ["name"] = path.Substring(split + 1),
                ["state"] = StateReady,
                ["registeredTime"] = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                ["lastRunTime"] = string.Empty,
                ["definition"] = request
            });
            changed = true;
            if (string.Equals(folder, HpsaFolder, StringComparison.OrdinalIgnoreCase) && tasks.Count(task => InFolder(task, HpsaFolder)) >= 2)
            {
                throw new ServiceFault(PsdrServiceErrors.HpHsaSuccess, path);
            }
            return true;
        }

        private static JToken Enable(JObject machine, JObject request, bool enable, ref bool changed)
        {
            JObject task = ExistingTask(machine, request);
            bool enabled = (int)task["state"] != StateDisabled;
            if (enabled == enable)
            {
                throw new ServiceFault(enable ? PsdrServiceErrors.TaskAlreadyEnabled : PsdrServiceErrors.TaskAlreadyDisabled, TaskPath(request));
            }
            task["state"] = enable ? StateReady : StateDisabled;
            changed = true;
            return true;
        }

        private static JToken Unregister(JObject machine, JObject request, ref bool changed)
        {
            ExistingTask(machine, request).Remove();
            changed = true;
            return true;
        }

        private static JToken Properties(JObject machine, JObject request)
        {
            JObject task = ExistingTask(machine, request);
            return new JObject
            {
                [PsdrSDKConstants.LastRunTimeJsonName] = task["lastRunTime"],
                [PsdrSDKConstants.TaskRegisteredTimeJsonName] = task["registeredTime"]
            };
        }

        /// <summary>
        /// The monitor runs while its task is registered and enabled (ready or running).
        /// </summary>
        private static JToken IsMonitorRunning(JObject machine, string requestJson, ref bool changed)
        {
            JObject task = FindTask(machine, TaskPath(JObject.Parse(requestJson)));
            return task != null && (int)task["state"] >= StateReady;
        }

        private static JToken DeleteFolder(JObject machine, string requestJson, ref bool changed)
        {
            string folder = ((string)JObject.Parse(requestJson)[PsdrSDKConstants.TaskFolderHierarchyJsonName]).Trim('\\');
            if (PrintService.List(machine, "tasks").Any(task => InFolder(task, folder)))
            {
                throw new ServiceFault(PsdrServiceErrors.InternalError, $"task folder {folder} is not empty");
            }
            if (string.Equals(folder, HpsaFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new ServiceFault(PsdrServiceErrors.HpHsaSuccess, folder);
            }
            return true;
        }

        private static JToken DeployMonitorBinaries(JObject machine, string requestJson, ref bool changed)
        {
            string folder = (string)JObject.Parse(requestJson)[PsdrSDKConstants.MonitorFolderHierarchyJsonName];
            if (string.IsNullOrEmpty(folder))
            {
                throw new ServiceFault(PsdrServiceErrors.InternalError, $"no {PsdrSDKConstants.MonitorFolderHierarchyJsonName}");
            }
            machine["monitorBinariesFolder"] = folder;
            changed = true;
            return true;
        }

        /// <summary>
        /// Removes the monitor's tasks and binaries and records that the service is uninstalled.
        /// </summary>
        private static JToken UnInstallServiceAndMonitor(JObject machine, string requestJson, ref bool changed)
        {
            foreach (JToken task in PrintService.List(machine, "tasks").Where(task => MonitorFolders.Any(folder => InFolder(task, folder))).ToList())
            {
                task.Remove();
            }
            machine.Remove("monitorBinariesFolder");
            machine["serviceUninstalled"] = true;
            changed = true;
            return true;
        }
    }
}
