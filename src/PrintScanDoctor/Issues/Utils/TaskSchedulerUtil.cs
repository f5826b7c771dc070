/*
 * Builds JSON requests for Windows Task Scheduler tasks and sends each one through the PsdrHelper
 * bridge client, blocking until that call finishes. The static HPSARegisterMonitorService flag
 * picks which pair of tasks is used. When it is false, the pair is Task1 and Task2 in the "HP\\HP
 * Print Scan Doctor" folder. When it is true, the pair is Task3 and Task4 in "HP\\HP PSDr".
 * Private builders put together a JSON object from a task's name and URI, shared settings and
 * per-task triggers, then serialize it. Public methods register, enable or disable, unregister,
 * query or read properties of those tasks, and every bridge failure is logged and rethrown.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Stateless apart from HPSARegisterMonitorService, so the result of every builder and public
    /// method depends on that flag's value at the moment of the call.
    /// </summary>
    static class TaskSchedulerUtil
    {
        /// <summary>
        /// False selects Task1/Task2 under "HP\\HP Print Scan Doctor" with a fixed executable path.
        /// True selects Task3/Task4 under "HP\\HP PSDr" with an executable path taken from the
        /// current directory. Register, unregister, property queries and the shared create settings
        /// all read it, so it must be set before any of them run.
        /// </summary>
        internal static bool HPSARegisterMonitorService;

        /// <summary>
        /// Returns a start time on the next calendar day between 08:mm:ss and 19:59 plus mm:ss,
        /// where mm:ss are the current minutes and seconds. Example: at 14:25:10, whole hours give
        /// 14:00:00, minus 8h gives 06:00:00, and 24h minus that gives 18h. Adding 18h to now lands
        /// on the next day at 08:25:10. A random 300 minutes then makes it 13:25:10.
        /// </summary>
        private static string GetTaskStartBoundry()
        {
            TimeSpan totalDay = new TimeSpan(24, 0, 0);
            TimeSpan totalToday = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

            // Dropping minutes and seconds leaves only the hour, so the later Add keeps the
            // current minutes and seconds instead of landing on an exact hour.
            totalToday -= new TimeSpan(0, DateTime.Now.Minute, DateTime.Now.Second);
            totalToday -= new TimeSpan(8, 0, 0);
            // 24h minus (hour minus 8h) is 32h minus the hour. Added to now, that reaches 08:00 on
            // the following day, plus the current minutes and seconds.
            TimeSpan totalForday = totalDay - totalToday;

            // Next(720) returns 0 to 719, so the start is spread over a 12-hour window after
            // 08:mm:ss.
            Int32 someMinute = (new Random()).Next(720);

            // In a custom format string, 'T' is not a specifier, so it is copied literally. The
            // result is a local time with no offset, in the shape the trigger boundary fields use.
            return DateTime.Now.Add(totalForday).AddMinutes(someMinute).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Always yields one of two values, "x64" or "x86". The answer comes from whether the
        /// operating system is 64-bit, not from the bitness of the running process.
        /// </summary>
        internal static void GetOSArchitecture(out string osArchitecture)
        {
            osArchitecture = string.Empty;

            if (Environment.Is64BitOperatingSystem)
            {
                osArchitecture = "x64";
            }
            else
            {
                osArchitecture = "x86";
            }
        }

        /// <summary>
        /// Add task folder, logon type, task path and group to CreateOrUpdateTask JSON
        /// request. Validate parameters.
        /// </summary>
        /// <param name="taskInfo">JSON request for CreateOrUpdateTask</param>
        /// <returns>Updated JSON request with task folder, logon type, task path and group.</returns>
        private static string GetCreateOrUpdateTaskJsonString(string taskInfo)
        {
            LoggerUtil.LogEntry("CreateOrUpdate task JSON request: " + taskInfo);

            // Parsing happens outside the try, so text that is not a JSON object throws straight
            // to the caller before any defaults are applied.
            JObject taskJson = JObject.Parse(taskInfo);

            try
            {
                // The ?? operator keeps a caller-supplied folder and logon type and fills in a
                // default only when the key is absent.
                taskJson["taskFolderHierarchy"] = taskJson["taskFolderHierarchy"] ?? "HP\\HP Print Scan Doctor";
                taskJson["principalLogonType"] = taskJson["principalLogonType"] ?? 4;

                // The tokens are joined as strings. Folder "HP\\HP Print Scan Doctor" and taskName
                // "X" give taskUri "HP\\HP Print Scan Doctor\\X". Any taskUri the caller sent is
                // replaced.
                taskJson["taskUri"] = taskJson["taskFolderHierarchy"] + "\\" + taskJson["taskName"];
                // Unlike the two defaults above, groupId is overwritten unconditionally.
                taskJson["groupId"] = "BUILTIN\\Users";
            }
            catch (Exception ex)
            {
                // Errors while setting defaults are only logged. Validation below still runs on
                // whatever the object holds, so a missing taskName is reported there.
                LoggerUtil.LogException(ex, string.Empty);
            }

            // Runs after the defaults are filled in, so a request that relied on the default
            // folder or logon type is not rejected for leaving them out.
            ValidateStringParameters(taskJson);
            ValidateVariantBoolParameters(taskJson);

            taskInfo = taskJson.ToString();

            LoggerUtil.LogExit("Updated JSON request with mandatory keys: " + taskInfo);

            return taskInfo;
        }

        /// <summary>
        /// Validate string parameters.
        /// Throw exception if necessary keys are not found in the JSON or if the value is null.
        /// </summary>
        /// <param name="jObject">JSON. Request for RPC PSDR SDK CreateOrUpdateTask.</param>
        private static void ValidateStringParameters(JObject jObject)
        {
            string prefixString = "\"";
            string postfixString = "\" key is not present";

            if (null == jObject["taskName"])
            {
                throw new Exception(prefixString + "taskName" + postfixString);
            }

            if (null == jObject["operationOnTask"])
            {
                throw new Exception(prefixString + "operationOnTask" + postfixString);
            }

            // Value<int>() throws if operationOnTask cannot be converted to an integer, so a
            // non-numeric value also aborts the request.
            int intOperationOnTask = jObject["operationOnTask"].Value<int>();

            // execActionPath is required only when operationOnTask is 0, the value the create
            // configurations in this class use. Other operations may leave it out.
            if (0 == intOperationOnTask &&
                null == jObject["execActionPath"])
            {
                throw new Exception(prefixString + "execActionPath" + postfixString);
            }
        }

        /// <summary>
        /// Only keys that are present are checked, so a request may leave any of these 15 flags
        /// out. The first present key that fails the check throws, and later keys are not examined.
        /// </summary>
        private static void ValidateVariantBoolParameters(JObject jObject)
        {
            var variantInt32Keys = new List<string>()
            {
                "allowDemandStart",
                "allowHardTerminate",
                "appUninstallTriggerEnabled",
                "disallowStartIfOnBatteries",
                "idleSettingRestartOnIdle",
                "idleSettingsStopOnIdleEnd",
                "logonTriggerEnabled",
                "networkConnectTriggerEnabled",
                "portChangeTriggerEnabled",
                "runOnlyIfIdle",
                "runOnlyIfNetworkAvailable",
                "startWhenAvailable",
                "stopIfGoingOnBatteries",
                "timeTriggerEnabled",
                "wakeToRun"
            };

            foreach (var key in variantInt32Keys)
            {
                if (null != jObject[key])
                {
                    // Value<int>() throws on a value that cannot become an integer, before the
                    // range check runs.
                    IsValidVariantBool(jObject[key].Value<int>(), key);
                }
            }
        }

        /// <summary>
        /// Check whether the "VARIANT_BOOL" key are valid.
        /// </summary>
        private static void IsValidVariantBool(int variant, string jsonKey)
        {
            string prefixString = "\"";
            string postfixString = "\" key has an invalid value. Possible values are 0 or -1 ";

            LoggerUtil.LogInfo(string.Format("Validating JSON key value for variant bool. Key = {0}, Value = {1}", jsonKey, variant));
            
            // Follows the COM VARIANT_BOOL convention: -1 means true and 0 means false. Any other
            // value, including 1, throws with the key name in the message.
            if (-1 != variant && 0 != variant)
                throw new Exception(prefixString + jsonKey + postfixString);
        }

        /// <summary>
        /// Never returns null and always holds two configurations. Each is built at call time, so
        /// timestamps and the random start boundary are fresh on every registration.
        /// </summary>
        private static List<string> GetCreateTaskJsonList()
        {
            List<string> createTaskJsonList = null;

            if (!HPSARegisterMonitorService)
            {
                createTaskJsonList = new List<string>
                {
                    CreateTask1JsonConfig(),
                    CreateTask2JsonConfig()
                };
            }
            else
            {
                createTaskJsonList = new List<string>
                {
                    CreateTask3JsonConfig(),
                    CreateTask4JsonConfig()
                };
            }

            return createTaskJsonList;
        }

        /// <summary>
        /// An id other than Task1 to Task4 returns an empty object, which the task-name validation
        /// would reject if the object were sent through CreateOrUpdateTask.
        /// </summary>
        private static JObject GetTaskRegInfoJson(string taskId)
        {
            LoggerUtil.LogInfo("Get task registration info for TaskId = " + taskId);

            JObject json = new JObject();

            if ("Task1" == taskId)
            {
                json["taskName"] = "Printer Health Monitor";
                json["taskUri"] = "HP\\HP Print Scan Doctor\\Printer Health Monitor";
            }
            else if ("Task2" == taskId)
            {
                json["taskName"] = "Printer Health Monitor Logon";
                json["taskUri"] = "HP\\HP Print Scan Doctor\\Printer Health Monitor Logon";
            }
            else if ("Task3" == taskId)
            {
                json["taskName"] = "HP PSDr Printer Health Monitor";
                json["taskUri"] = "HP\\HP PSDr\\HP PSDr Printer Health Monitor";
            }
            else if ("Task4" == taskId)
            {
                json["taskName"] = "HP PSDr Printer Health Monitor Logon";
                json["taskUri"] = "HP\\HP PSDr\\HP PSDr Printer Health Monitor Logon";
            }
            
            return json;
        }

        /// <summary>
        /// Holds the settings shared by all four create configurations. None of its keys overlap
        /// with the name and URI from GetTaskRegInfoJson, so the merge order of the two does not
        /// matter.
        /// </summary>
        private static JObject GetTaskCommonSettingsJson()
        {
            JObject commonJson = new JObject();

            commonJson["operationOnTask"] = 0;
            commonJson["registrationInfoAuthorName"] = "HP Inc.";
            // Must match the folder that appears in the taskUri values from GetTaskRegInfoJson for
            // the same flag value.
            commonJson["taskFolderHierarchy"] = (HPSARegisterMonitorService ? "HP\\HP PSDr" : "HP\\HP Print Scan Doctor");

            if(HPSARegisterMonitorService)
            {
                // Built from the process's current working directory at call time, so the
                // registered path changes if the working directory is different when this runs.
                commonJson["execActionPath"] = Directory.GetCurrentDirectory() + "\\HPPSDrPrinterHealthMonitor.exe";

            }
            else
            {
                commonJson["execActionPath"] = @"C:\Program Files\HPPrintScanDoctor\HPPrinterHealthMonitor.exe";
            }

            commonJson["principalLogonType"] = 4;
            commonJson["groupId"] = "BUILTIN\\Users";
            commonJson["disallowStartIfOnBatteries"] = 0;
            commonJson["stopIfGoingOnBatteries"] = 0;
            // Boolean settings use -1 for true and 0 for false, matching the VARIANT_BOOL check
            // applied by CreateOrUpdateTask.
            commonJson["wakeToRun"] = -1;
            commonJson["runOnlyIfNetworkAvailable"] = 0;
            commonJson["allowDemandStart"] = -1;
            commonJson["startWhenAvailable"] = -1;
            // Durations here and in the trigger builders are ISO 8601 duration strings: PT72H is
            // 72 hours, PT1H one hour and PT10M ten minutes.
            commonJson["taskExecutionTimeLimit"] = "PT72H";
            commonJson["allowHardTerminate"] = -1;

            return commonJson;
        }

        /// <summary>
        /// The first create configuration combines name and URI with the shared settings, then adds
        /// one time trigger and three event triggers: app uninstall, network connect and port
        /// change. Idle-only running is turned off. It is sent directly to CreateOrUpdateTaskAsync,
        /// without the default-filling and validation step.
        /// </summary>
        private static string CreateTask1JsonConfig()
        {
            JObject json = new JObject();

            // Merging into an empty object copies the keys of both sources into one request.
            json.Merge(GetTaskRegInfoJson("Task1"));
            json.Merge(GetTaskCommonSettingsJson());

            json["registrationInfoDescription"] = "HP Printer Health Monitor.";

            json["timeTriggerId"] = "TimeTrigger1";
            json["timeTriggerEnabled"] = -1;
            // Repeats every 24 hours from a start the next day between 08:mm and 19:59 plus mm:ss,
            // with up to a further 10 minutes of random delay.
            json["timeTriggerStartBoundary"] = GetTaskStartBoundry();
            json["timeTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["timeTriggerExecutionTimeLimit"] = "PT1H";
            json["timeTriggerRepetitionInterval"] = "PT24H";
            json["timeTriggerRepetitionDuration"] = string.Empty;
            json["timeTriggerRandomDelay"] = "PT10M";

            string appFamilyName = string.Empty;
            // Captured once, so the three event triggers below share the same start boundary.
            string currentDateStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            json["appUninstallTriggerId"] = "AppUninstall";
            json["appUninstallTriggerEnabled"] = -1;
            json["appUninstallTriggerStartBoundary"] = currentDateStr;
            json["appUninstallTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["appUninstallTriggerExecutionTimeLimit"] = "PT1H";
            json["appUninstallTriggerRepetitionInterval"] = string.Empty;
            json["appUninstallTriggerRepetitionDuration"] = string.Empty;
            json["appUninstallTriggerDelay"] = "PT1S";
            // appFamilyName is concatenated into the PackageFullName condition of this event-log
            // XPath subscription.
            json["appUninstallTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-AppXDeploymentServer/Operational'><Select Path='Microsoft-Windows-AppXDeploymentServer/Operational'>*[System[Provider[@Name='Microsoft-Windows-AppXDeployment-Server'] and (Level = 4 or Level = 0) and Task = 3 and (band(Keywords, 1)) and (EventID = 400)]] and *[EventData[Data[@Name='PackageFullName'] = '" + appFamilyName + "' and Data[@Name='DeploymentOperation'] = '2']]</Select></Query></QueryList>";

            json["networkConnectTriggerId"] = "NetworkConnect";
            json["networkConnectTriggerEnabled"] = -1;
            json["networkConnectTriggerStartBoundary"] = currentDateStr;
            json["networkConnectTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["networkConnectTriggerExecutionTimeLimit"] = "PT1H";
            json["networkConnectTriggerRepetitionInterval"] = string.Empty;
            json["networkConnectTriggerRepetitionDuration"] = string.Empty;
            json["networkConnectTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-NetworkProfile/Operational'><Select Path='Microsoft-Windows-NetworkProfile/Operational'>*[System[Provider[@Name='Microsoft-Windows-NetworkProfile'] and EventID = 10000]] and *[EventData[Data[@Name='State'] = '1']]</Select></Query></QueryList>";

            json["portChangeTriggerId"] = "PortChange";
            json["portChangeTriggerEnabled"] = -1;
            json["portChangeTriggerStartBoundary"] = currentDateStr;
            json["portChangeTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["portChangeTriggerExecutionTimeLimit"] = "PT1H";
            json["portChangeTriggerRepetitionInterval"] = string.Empty;
            json["portChangeTriggerRepetitionDuration"] = string.Empty;
            json["portChangeTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-Kernel-PnP/Configuration'><Select Path='Microsoft-Windows-Kernel-PnP/Configuration'>*[System[Provider[@Name = 'Microsoft-Windows-Kernel-PnP'] and(EventID = 400)]]  and *[EventData[Data[@Name='MatchingDeviceId'] = 'PRINTENUM\\LocalPrintQueue']]</Select></Query></QueryList>";

            json["runOnlyIfIdle"] = 0;
            json["idleSettingsWaitTimeout"] = string.Empty;
            json["idleSettingsIdleDuration"] = string.Empty;
            json["idleSettingRestartOnIdle"] = 0;
            json["idleSettingsStopOnIdleEnd"] = 0;

            LoggerUtil.LogInfo("Generated JSON configuration for creating taskId = " + "Task1");
            return json.ToString();
        }

        //Task2 associated with LogonTrigger
        private static string CreateTask2JsonConfig()
        {
            JObject json = new JObject();

            json.Merge(GetTaskRegInfoJson("Task2"));
            json.Merge(GetTaskCommonSettingsJson());
            
            json["registrationInfoDescription"] = "HP Printer Health Monitor Logon Task.";

            json["logonTriggerId"] = "Logon";
            json["logonTriggerEnabled"] = -1;
            json["logonTriggerStartBoundary"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            json["logonTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["logonTriggerExecutionTimeLimit"] = "PT1H";
            json["logonTriggerRepetitionInterval"] = string.Empty;
            json["logonTriggerRepetitionDuration"] = string.Empty;
            json["logonTriggerUserId"] = string.Empty;

            // With runOnlyIfIdle set to -1, the task waits up to 24 hours for 15 minutes of idle
            // time. The two restart and stop idle flags stay off.
            json["runOnlyIfIdle"] = -1;
            json["idleSettingsWaitTimeout"] = "PT24H";
            json["idleSettingsIdleDuration"] = "PT15M";
            json["idleSettingRestartOnIdle"] = 0;
            json["idleSettingsStopOnIdleEnd"] = 0;

            LoggerUtil.LogInfo("Generated JSON configuration for creating taskId = " + "Task2");
            return json.ToString();
        }

        /// <summary>
        /// Mirrors Task1 with the PSDr name, URI and description, and adds principalRunLevel. The
        /// folder and executable path come from the flag-dependent shared settings.
        /// </summary>
        private static string CreateTask3JsonConfig()
        {
            JObject json = new JObject();

            json.Merge(GetTaskRegInfoJson("Task3"));
            json.Merge(GetTaskCommonSettingsJson());

            // Set only on Task3 and Task4. The Task1 and Task2 configurations leave this key out.
            json["principalRunLevel"] = 1;

            json["registrationInfoDescription"] = "HP PSDr Printer Health Monitor.";

            json["timeTriggerId"] = "TimeTrigger1";
            json["timeTriggerEnabled"] = -1;
            json["timeTriggerStartBoundary"] = GetTaskStartBoundry();
            json["timeTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["timeTriggerExecutionTimeLimit"] = "PT1H";
            json["timeTriggerRepetitionInterval"] = "PT24H";
            json["timeTriggerRepetitionDuration"] = string.Empty;
            json["timeTriggerRandomDelay"] = "PT10M";

            string appFamilyName = string.Empty;
                
            string currentDateStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            json["appUninstallTriggerId"] = "AppUninstall";
            json["appUninstallTriggerEnabled"] = -1;
            json["appUninstallTriggerStartBoundary"] = currentDateStr;
            json["appUninstallTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["appUninstallTriggerExecutionTimeLimit"] = "PT1H";
            json["appUninstallTriggerRepetitionInterval"] = string.Empty;
            json["appUninstallTriggerRepetitionDuration"] = string.Empty;
            json["appUninstallTriggerDelay"] = "PT1S";
            json["appUninstallTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-AppXDeploymentServer/Operational'><Select Path='Microsoft-Windows-AppXDeploymentServer/Operational'>*[System[Provider[@Name='Microsoft-Windows-AppXDeployment-Server'] and (Level = 4 or Level = 0) and Task = 3 and (band(Keywords, 1)) and (EventID = 400)]] and *[EventData[Data[@Name='PackageFullName'] = '" + appFamilyName + "' and Data[@Name='DeploymentOperation'] = '2']]</Select></Query></QueryList>";

            json["networkConnectTriggerId"] = "NetworkConnect";
            json["networkConnectTriggerEnabled"] = -1;
            json["networkConnectTriggerStartBoundary"] = currentDateStr;
            json["networkConnectTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["networkConnectTriggerExecutionTimeLimit"] = "PT1H";
            json["networkConnectTriggerRepetitionInterval"] = string.Empty;
            json["networkConnectTriggerRepetitionDuration"] = string.Empty;
            json["networkConnectTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-NetworkProfile/Operational'><Select Path='Microsoft-Windows-NetworkProfile/Operational'>*[System[Provider[@Name='Microsoft-Windows-NetworkProfile'] and EventID = 10000]] and *[EventData[Data[@Name='State'] = '1']]</Select></Query></QueryList>";

            json["portChangeTriggerId"] = "PortChange";
            json["portChangeTriggerEnabled"] = -1;
            json["portChangeTriggerStartBoundary"] = currentDateStr;
            json["portChangeTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["portChangeTriggerExecutionTimeLimit"] = "PT1H";
            json["portChangeTriggerRepetitionInterval"] = string.Empty;
            json["portChangeTriggerRepetitionDuration"] = string.Empty;
            json["portChangeTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-Kernel-PnP/Configuration'><Select Path='Microsoft-Windows-Kernel-PnP/Configuration'>*[System[Provider[@Name = 'Microsoft-Windows-Kernel-PnP'] and(EventID = 400)]]  and *[EventData[Data[@Name='MatchingDeviceId'] = 'PRINTENUM\\LocalPrintQueue']]</Select></Query></QueryList>";

            json["runOnlyIfIdle"] = 0;
            json["idleSettingsWaitTimeout"] = string.Empty;
            json["idleSettingsIdleDuration"] = string.Empty;
            json["idleSettingRestartOnIdle"] = 0;
            json["idleSettingsStopOnIdleEnd"] = 0;

            LoggerUtil.LogInfo("Generated JSON configuration for creating taskId = " + "Task3");
            return json.ToString();
        }

        //Task4 associated with LogonTrigger
        private static string CreateTask4JsonConfig()
        {
            JObject json = new JObject();

            json.Merge(GetTaskRegInfoJson("Task4"));
            json.Merge(GetTaskCommonSettingsJson());

            json["registrationInfoDescription"] = "HP PSDr Printer Health Monitor Logon Task.";

            json["principalRunLevel"] = 1;

            json["logonTriggerId"] = "Logon";
            json["logonTriggerEnabled"] = -1;
            json["logonTriggerStartBoundary"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            json["logonTriggerEndBoundary"] = "2040-01-01T12:00:00";
            json["logonTriggerExecutionTimeLimit"] = "PT1H";
            json["logonTriggerRepetitionInterval"] = string.Empty;
            json["logonTriggerRepetitionDuration"] = string.Empty;
            json["logonTriggerUserId"] = string.Empty;

            json["runOnlyIfIdle"] = -1;
            json["idleSettingsWaitTimeout"] = "PT24H";
            json["idleSettingsIdleDuration"] = "PT15M";
            json["idleSettingRestartOnIdle"] = 0;
            json["idleSettingsStopOnIdleEnd"] = 0;

            LoggerUtil.LogInfo("Generated JSON configuration for creating taskId = " + "Task4");
            return json.ToString();
        }

        /// <summary>
        /// The folder is fixed to "HP\\HP PSDr" whatever the flag holds. operationOnTask is 2 when
        /// the argument is true and 3 when it is false.
        /// </summary>
        private static JObject GetEnableTaskCommonSettingsJson(bool EnableoeDisableHPSATask)
        {
            JObject commonJson = new JObject();

            commonJson["taskFolderHierarchy"] = "HP\\HP PSDr";
            commonJson["operationOnTask"] = EnableoeDisableHPSATask ? 2 : 3;

            return commonJson;
        }

        private static JObject GetUnregisterTaskCommonSettingsJson(bool stopTheTask)
        {
            JObject commonJson = new JObject();

            // stopTask uses the same -1/0 convention, and operationOnTask 4 is sent with it for
            // both tasks of the pair.
            commonJson["stopTask"] = stopTheTask ? -1 : 0;
            commonJson["taskFolderHierarchy"] = (HPSARegisterMonitorService ? "HP\\HP PSDr" : "HP\\HP Print Scan Doctor");

            commonJson["operationOnTask"] = 4;

            return commonJson;
        }

        /// <summary>
        /// Always returns two unregister requests. The name and URI come first and the stop, folder
        /// and operation keys are merged in after them.
        /// </summary>
        private static List<string> GetUnregisterTaskJsonString(bool stopTheTask)
        {
            List<string> taskUnRegisteriInfoJson = new List<string>();

            JObject json = null;

            if (!HPSARegisterMonitorService)
            {
                json = GetTaskRegInfoJson("Task1");
                json.Merge(GetUnregisterTaskCommonSettingsJson(stopTheTask));
                taskUnRegisteriInfoJson.Add(json.ToString());

                json = null;
                json = GetTaskRegInfoJson("Task2");
                json.Merge(GetUnregisterTaskCommonSettingsJson(stopTheTask));
                taskUnRegisteriInfoJson.Add(json.ToString());
            }
            else
            {
                json = null;
                json = GetTaskRegInfoJson("Task3");
                json.Merge(GetUnregisterTaskCommonSettingsJson(stopTheTask));
                taskUnRegisteriInfoJson.Add(json.ToString());

                json = null;
                json = GetTaskRegInfoJson("Task4");
                json.Merge(GetUnregisterTaskCommonSettingsJson(stopTheTask));
                taskUnRegisteriInfoJson.Add(json.ToString());
            }
            
            LoggerUtil.LogInfo("Generated JSON query for unregistering scheduled tasks.");
            
            return taskUnRegisteriInfoJson;
        }


        /// <summary>
        /// Always targets Task3 and Task4, independent of HPSARegisterMonitorService.
        /// </summary>
        private static List<string> GetEnableOrDisableTaskJsonString(bool EnableoeDisableHPSATask)
        {
            List<string> taskEnableOrDisableInfoJson = new List<string>();

            JObject json = null;

            json = GetTaskRegInfoJson("Task3");
            json.Merge(GetEnableTaskCommonSettingsJson(EnableoeDisableHPSATask));
            taskEnableOrDisableInfoJson.Add(json.ToString());

            json = null;
            json = GetTaskRegInfoJson("Task4");
            json.Merge(GetEnableTaskCommonSettingsJson(EnableoeDisableHPSATask));
            taskEnableOrDisableInfoJson.Add(json.ToString());

            LoggerUtil.LogInfo("Generated JSON query for EnableOrDisable scheduled tasks.");

            return taskEnableOrDisableInfoJson;
        }

        /// <summary>
        /// Sends one request per task, in order. The first failure stops the loop, so Task4 is left
        /// untouched if Task3 fails.
        /// </summary>
        public static void EnableorDisableHPSATask(bool EnableoeDisableHPSATask)
        {
            LoggerUtil.LogEntry();

            List<string> taskConfigInfoJson = GetEnableOrDisableTaskJsonString(EnableoeDisableHPSATask);

            if (null != taskConfigInfoJson)
            {
                foreach (var taskInfoJson in taskConfigInfoJson)
                {
                    try
                    {
                        // Task.Run runs the bridge call on a thread-pool thread and Wait blocks
                        // until it completes. This keeps the method synchronous, and the awaited
                        // continuation does not need the caller's synchronization context.
                        Task.Run(async () =>
                        {
                            return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.CreateOrUpdateTaskAsync(taskInfoJson);

                        }).Wait();
                    }
                    catch (Exception ex)
                    {
                        // Wait surfaces a failure as an AggregateException. That exception is
                        // logged and rethrown, so the exit log below runs only when every request
                        // succeeds.
                        LoggerUtil.LogException(ex);
                        throw ex;
                    }
                }
            }

            LoggerUtil.LogExit("Task EnableorDisableHPSATask successful.");

        }
                
        /// <summary>
        /// Registers the two tasks chosen by HPSARegisterMonitorService. If the first registration
        /// fails, the exception propagates and the second is not attempted.
        /// </summary>
        public static void RegisterScheduledTask()
        {
            LoggerUtil.LogEntry();

            List<string> taskConfigInfoJson = GetCreateTaskJsonList();

            if (null != taskConfigInfoJson)
            {
                foreach (var taskInfoJson in taskConfigInfoJson)
                {
                    try
                    {
                        Task.Run(async () =>
                        {
                            return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.CreateOrUpdateTaskAsync(taskInfoJson);

                        }).Wait();
                    }
                    catch(Exception ex)
                    {
                        LoggerUtil.LogException(ex);
                        throw ex;
                    }
                }
            }
            
            LoggerUtil.LogExit("Task Registration successful.");
            
        }

        /// <summary>
        /// Sends the module folder for the deployment. It lies under "Program Files (x86)" on a
        /// 64-bit OS and under "Program Files" otherwise.
        /// </summary>
        public static void DeployMonitorBinaries()
        {
            LoggerUtil.LogEntry();

            JObject json = new JObject();

            GetOSArchitecture(out string HPSASysOSBitness);
            // GetOSArchitecture always sets "x64" or "x86", so the folder key is always added.
            if (!string.IsNullOrEmpty(HPSASysOSBitness))
            {
                json["HPPSDrFolderHierarchy"] = (HPSASysOSBitness.Contains("x64") ? "C:\\Program Files (x86)\\HP\\HP Support Framework\\Modules\\PSDR" : "C:\\Program Files\\HP\\HP Support Framework\\Modules\\PSDR");
            }
            
            string deployInfoJson = json.ToString(); ;
            
            try
            {
                Task.Run(async () =>
                {
                    return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.DeployMonitorBinaries(deployInfoJson);

                }).Wait();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                throw ex;
            }
            
            LoggerUtil.LogExit("Successfully Copied Binaries");

        }

        /// <summary>
        /// Unregisters both tasks for the current flag value, then deletes their folder. A failed
        /// unregister throws before the folder deletion, which leaves the folder and any remaining
        /// task in place.
        /// </summary>
        public static void UnRegisterScheduledTask(PsdrUnregisterMonitorResponse response, bool stopTheTask)
        {
            LoggerUtil.LogEntry();

            List<string> taskUnRegisteriInfoJson = GetUnregisterTaskJsonString(stopTheTask);

            if (null != taskUnRegisteriInfoJson)
            {
                foreach (var taskUnRegisterInfoMessage in taskUnRegisteriInfoJson)
                {
                    try
                    {
                        Task.Run(async () =>
                        {
                            return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.UnRegisterScheduledTaskAsync(taskUnRegisterInfoMessage);
                            
                        }).Wait();
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.LogException(ex);
                        throw ex;
                    }
                }
            }

            // The folder is deleted only after both tasks have been unregistered.
            DeleteTaskFolder((HPSARegisterMonitorService ? "HP\\HP PSDr" : "HP\\HP Print Scan Doctor"));
            
            LoggerUtil.LogExit("Task Unregistration successful.");

        }


        /// <summary>
        /// Queries Task3 only. The task's state is passed back through state, which stays UnKnown
        /// unless the bridge call succeeds.
        /// </summary>
        public static bool GetHPSATaskStatus(out Enums.TaskState state)
        {
            LoggerUtil.LogEntry();

            bool retValue = false;

            state = Enums.TaskState.UnKnown;
            
            List<string> isTaskExistList = new List<string>();

            JObject json = null;

            json = GetTaskRegInfoJson("Task3");
            isTaskExistList.Add(json.ToString());

            if (null != isTaskExistList)
            {
                foreach (var isTaskExistInfoMessage in isTaskExistList)
                {
                    try
                    {
                        Task<uint> StatusTask = Task.Run(async () =>
                        {
                           return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.GetHPSATaskStatus(isTaskExistInfoMessage);

                        });

                        StatusTask.Wait();
                        
                        // The uint from the bridge is cast directly to the enum. A number with no
                        // matching member still converts without error.
                        state = (Enums.TaskState)StatusTask.Result;
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.LogException(ex);
                        throw ex;
                    }
                }
            }

            return retValue;

        }

        /// <summary>
        /// Queries Task1 and then Task2; the monitor runs when either task does.
        /// </summary>
        public static bool IsMonitorServiceRunning()
        {
            LoggerUtil.LogEntry();

            bool retValue = false;

            List<string> isTaskExistList = new List<string>();

            JObject json = null;

            // Task1 and Task2 are queried whatever HPSARegisterMonitorService holds.
            json = GetTaskRegInfoJson("Task1");
            isTaskExistList.Add(json.ToString());
            json = GetTaskRegInfoJson("Task2");
            isTaskExistList.Add(json.ToString());

            if (null != isTaskExistList)
            {
                foreach (var isTaskExistInfoMessage in isTaskExistList)
                {
                    try
                    {
                        Task<bool> StatusTask = Task.Run(async () =>
                        {
                            return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.IsMonitorServiceRunning(isTaskExistInfoMessage);

                        });

                        StatusTask.Wait();

                        // OR-ing keeps true once any task reports running. Both tasks are still
                        // queried, and a failure on either one throws instead of returning a
                        // partial result.
                        retValue |= StatusTask.Result;
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.LogException(ex);
                        throw ex;
                    }
                }
            }

            return retValue;

        }

        /// <summary>
        /// Builds a properties query (operationOnTask 5) for a task in the flag's current folder.
        /// </summary>
        private static string GetTaskPropertiesJsonString(string taskName)
        {
            JObject json = new JObject();

            json["taskName"] = taskName;
            json["taskFolderHierarchy"] = (HPSARegisterMonitorService ? "HP\\HP PSDr" : "HP\\HP Print Scan Doctor");
            json["operationOnTask"] = 5;
            json["principalLogonType"] = 4;
            // Flag false and taskName "Printer Health Monitor" give "HP\\HP Print Scan
            // Doctor\\Printer Health Monitor".
            json["taskUri"] = json["taskFolderHierarchy"] + "\\" + json["taskName"]; ;
            json["groupId"] = "BUILTIN\\Users";

            LoggerUtil.LogInfo("Generated JSON query for GetTaskPropertiesJsonString.");

            return json.ToString();
        }

        /// <summary>
        /// True only when lastSavedDay matches today's date string exactly. Null, empty or
        /// whitespace input returns false without any comparison.
        /// </summary>
        public static bool IsSameDay(string lastSavedDay)
        {
            LoggerUtil.LogEntry("LastSavedDay : " + lastSavedDay);

            bool isSameDay = false;

            if (!string.IsNullOrWhiteSpace(lastSavedDay))
            {
                // In a custom format, "/" becomes the current culture's date separator. The saved
                // value must have been produced with the same culture and pattern to ever match.
                string todayDate = DateTime.Now.ToString("dd/MM/yyyy");

                LoggerUtil.LogEntry("todayDate : " + todayDate);

                if (lastSavedDay == todayDate)
                {
                    isSameDay = true;
                }
            }

            LoggerUtil.LogExit($"isSameDay : {isSameDay}");

            return isSameDay;
        }

        /// <summary>
        /// Counts whole days since the registration date of "Printer Health Monitor". Any
        /// exception, including a failed properties query, is logged and yields 0.
        /// </summary>
        public static int GetNumberOfDaysElapsed()
        {
            LoggerUtil.LogEntry();

            int numberofDaysElapsed = 0;

            try
            {
                var taskPropertiesResponse = new PsdrGetTaskPropertiesResponse();

                // The task name is fixed, and the folder still comes from
                // HPSARegisterMonitorService through GetTaskPropertiesJsonString.
                GetTaskProperties(taskPropertiesResponse, "Printer Health Monitor");

                DateTime todayDate = DateTime.Now;

                LoggerUtil.LogInfo("Today's Date = " + todayDate.ToString("dd/MM/yy"));

                DateTime regTime;

                // If parsing fails, only a log entry is written. regTime is left at
                // DateTime.MinValue, so the count becomes days since the start of the calendar, a
                // very large number.
                if (!DateTime.TryParseExact(taskPropertiesResponse.TaskProperties.RegisteredDateTime, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out regTime))
                {
                    LoggerUtil.LogInfo("The Registered Date and time is not in the input format");
                }

                LoggerUtil.LogInfo("Registered Date = " + regTime.ToString("dd/MM/yy"));

                // Days truncates toward zero. With a registration date three days ago parsed as
                // midnight and the time now 15:00, the span is 3 days 15 hours and the result is
                // 3.
                numberofDaysElapsed = (todayDate - regTime).Days;
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit($"NumberofDaysElapsed : {numberofDaysElapsed}");

            return numberofDaysElapsed;
        }

        /// <summary>
        /// Fills LastRunTime and RegisteredDateTime on the caller's response from the bridge result
        /// keys LastRunTime and TaskRegisteredTime. Failures are logged and rethrown, and the
        /// response is left as it was.
        /// </summary>
        public static void GetTaskProperties(PsdrGetTaskPropertiesResponse response, string taskName)
        {
            LoggerUtil.LogEntry();

            string taskPropertiesJson = GetTaskPropertiesJsonString(taskName);
            
            try
            {
                Task<JObject> taskProperties = Task.Run(async () =>
                {
                    return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.GetTaskProperties(taskPropertiesJson);

                });

                taskProperties.Wait();

                JObject properties = taskProperties.Result;

                response.TaskProperties.LastRunTime = properties.Value<string>("LastRunTime");
                response.TaskProperties.RegisteredDateTime = properties.Value<string>("TaskRegisteredTime");

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                throw ex;
            }
            
            LoggerUtil.LogExit("GetTaskProperties successful." +
                " LastRunTime = " + response.TaskProperties.LastRunTime + ", " +
                "RegisteredDateAndTime = " + response.TaskProperties.RegisteredDateTime + " ");
        }

        /// <summary>
        /// Unlike the other public methods, this sends a caller-supplied request. That request
        /// first gets default-filling and validation, and nothing is sent if validation throws.
        /// Errors are not caught here.
        /// </summary>
        public static void CreateOrUpdateTask(string taskInfo = null)
        {
            LoggerUtil.LogEntry("taskInfo = " + taskInfo);

            taskInfo = GetCreateOrUpdateTaskJsonString(taskInfo);
            
            Task.Run(async () =>
            {
                return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.CreateOrUpdateTaskAsync(taskInfo);

            }).Wait();
            
            LoggerUtil.LogExit("Successfully updated the task.");
        }

        /// <summary>
        /// Removes the given Task Scheduler folder. It is called by UnRegisterScheduledTask after
        /// its tasks are gone, and any failure propagates from Wait.
        /// </summary>
        private static void DeleteTaskFolder(string taskFolderHierarchy)
        {
            LoggerUtil.LogEntry();
            
            Task.Run(async () =>
            {
                return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.DeleteTaskFolderAsync(taskFolderHierarchy);

            }).Wait();
            
            LoggerUtil.LogExit("Successfully deleted task folder : " + taskFolderHierarchy);
        }

        private static string GetIsAppInstalledJsonString(string appName)
        {
            JObject json = new JObject();

            json["appFamilyName"] = appName;

            return json.ToString();
        }

        /// <summary>
        /// Maps the bridge's bool to PsdrBoolResult.True or False. The name is passed both raw and
        /// wrapped as JSON under appFamilyName.
        /// </summary>
        public static PsdrBoolResult IsAppInstalled(string appFamilyName)
        {
            PsdrBoolResult psdrBoolResult = PsdrBoolResult.False;

            string IsAppInstalledJsonString = GetIsAppInstalledJsonString(appFamilyName);
            
            Task<bool> isAppInstalledTask = Task.Run(async () =>
            {
                return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.IsAppInstalled(appFamilyName, IsAppInstalledJsonString);

            });
            
            isAppInstalledTask.Wait();
            
            if (isAppInstalledTask.Result)
            {
                psdrBoolResult = PsdrBoolResult.True;
            }

            return psdrBoolResult;
        }

        /// <summary>
        /// Blocks until the bridge's uninstall call finishes. Failures are not caught here and
        /// reach the caller.
        /// </summary>
        public static void UnInstallNTServiceAndMonitor()
        {
            Task.Run(async () =>
            {
                return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.UnInstallNTServiceAndMonitor();

            }).Wait();
        }
    }
}
