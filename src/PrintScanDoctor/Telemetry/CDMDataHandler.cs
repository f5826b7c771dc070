using System;
using System.IO;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvevo.CDMDataEventHandler
{
    /// <summary>
    /// Builds one telemetry event at a time (Initialize, then a Fill, then Finish) and appends each
    /// finished event as one JSON line to the outbox file. The analytics back end that would pick
    /// the outbox up is not part of this library.
    /// </summary>
    public static class CDMDataHandler
    {
        /// <summary>
        /// The outbox: one JSON event per line.
        /// </summary>
        public static string OutboxPath { get; } = Path.Combine(Path.GetTempPath(), "PSDr", "cdm-outbox.jsonl");

        private static JObject appFields;
        private static JObject pendingEvent;

        /// <summary>
        /// Keeps the app fields that go into every event, and drops an event not yet finished.
        /// </summary>
        public static void InitializeDataCollection(string appName, string appVersion, string appInstanceId, string backgroundServiceVersion, string systemUuid, string osName)
        {
            LoggerUtil.LogEntry();
            appFields = new JObject
            {
                ["appName"] = appName,
                ["appVersion"] = appVersion,
                ["appInstanceId"] = appInstanceId,
                ["backgroundServiceVersion"] = backgroundServiceVersion,
                ["systemUuid"] = systemUuid,
                ["osName"] = osName
            };
            pendingEvent = null;
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Builds a "diagnoseInfo" event from the five JSON parts.
        /// </summary>
        public static void ValidateAndFillDiagnoseInfoSchema(string printQueueDataJson, string printSubSystemJson, string printHealthMonitorJson, string diagnoseDataJson, string deviceInfoJson)
        {
            LoggerUtil.LogEntry();
            BuildEvent("diagnoseInfo", "printQueueData", printQueueDataJson, "printSubSystem", printSubSystemJson,
                "printHealthMonitor", printHealthMonitorJson, "diagnoseData", diagnoseDataJson, "deviceInfo", deviceInfoJson);
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Builds a "driverInfo" event from the driver and device JSON parts.
        /// </summary>
        public static void FillDriverInfoSchema(string driverDataJson, string deviceInfoJson)
        {
            LoggerUtil.LogEntry();
            BuildEvent("driverInfo", "driverData", driverDataJson, "deviceInfo", deviceInfoJson);
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Appends the built event as one line to the outbox and clears it; does nothing when no
        /// event was built.
        /// </summary>
        public static void FinishDataCollection()
        {
            LoggerUtil.LogEntry();
            try
            {
                if (pendingEvent != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(OutboxPath));
                    File.AppendAllText(OutboxPath, pendingEvent.ToString(Formatting.None) + "\n");
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            pendingEvent = null;
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// parts are name/JSON pairs. Any part that is not valid JSON is logged and no event is built.
        /// </summary>
        private static void BuildEvent(string eventType, params string[] parts)
        {
            pendingEvent = null;
            try
            {
                JObject built = new JObject
                {
                    ["eventType"] = eventType,
                    ["timestamp"] = DateTime.UtcNow.ToString("o"),
                    ["app"] = appFields?.DeepClone()
                };
                for (int i = 0; i < parts.Length; i += 2)
                {
                    built[parts[i]] = JToken.Parse(parts[i + 1]);
                }
                pendingEvent = built;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "Telemetry event " + eventType + " not built: a part is not valid JSON.");
            }
        }
    }
}
