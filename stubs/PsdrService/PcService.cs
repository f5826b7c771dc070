// Stand-in for the elevated service behind the RPC endpoint: its commands about the PC itself (part
// of "PrintService"), acting on the stand-in PC's "wifi", "apps", "wmi" and "serviceVersion".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// "wifi" is { "interfaceFound", "connected", "ssid", "category" (WifiNetworkCategory value),
    /// "encrypted", "passphrase" }; "apps" lists package family names; "wmi" is
    /// { "&lt;WMI class&gt;": { "&lt;property&gt;": value } }, one object per class.
    /// </summary>
    public static class PcService
    {
        public static void AddCommands(Dictionary<uint, CommandHandler> commands)
        {
            commands[(uint)PrintCommands.GetWifiNetworkCategory] = (JObject machine, string requestJson, ref bool changed) => ConnectedWifi(machine)["category"];
            commands[(uint)PrintCommands.SetWifiNetworkCategory] = SetWifiCategory;
            commands[(uint)PrintCommands.GetWifiPassphrase] = GetWifiPassphrase;
            commands[(uint)PrintCommands.CheckElevatedAccess] = (JObject machine, string requestJson, ref bool changed) => true;
            commands[(uint)PrintCommands.GetNTServiceVersion] = (JObject machine, string requestJson, ref bool changed) => machine["serviceVersion"];
            commands[(uint)PrintCommands.IsAppInstalled] = IsAppInstalled;
            commands[(uint)PrintCommands.RetrieveSystemData] = GetWmiValue;
        }

        private static JObject ConnectedWifi(JObject machine)
        {
            JObject wifi = machine["wifi"] as JObject ?? new JObject();
            if ((bool?)wifi["interfaceFound"] != true)
            {
                throw new ServiceFault(PsdrServiceErrors.WlanNoInterfaceFound, string.Empty);
            }
            if ((bool?)wifi["connected"] != true)
            {
                throw new ServiceFault(PsdrServiceErrors.WlanNotConnected, string.Empty);
            }
            return wifi;
        }

        private static JToken SetWifiCategory(JObject machine, string requestJson, ref bool changed)
        {
            ConnectedWifi(machine)["category"] = JObject.Parse(requestJson)[PsdrSDKConstants.NetworkCategoryJsonName];
            changed = true;
            return true;
        }

        private static JToken GetWifiPassphrase(JObject machine, string requestJson, ref bool changed)
        {
            JObject wifi = ConnectedWifi(machine);
            if ((bool?)wifi["encrypted"] != true)
            {
                throw new ServiceFault(PsdrServiceErrors.WirelessProfileNoEncryption, (string)wifi["ssid"]);
            }
            return wifi["passphrase"];
        }

        private static JToken IsAppInstalled(JObject machine, string requestJson, ref bool changed)
        {
            string appFamilyName = (string)JObject.Parse(requestJson)[PsdrSDKConstants.AppFamilyNameJsonName];
            return PrintService.List(machine, "apps").Any(app => string.Equals((string)app, appFamilyName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The property of the class the query selects FROM.
        /// </summary>
        private static JToken GetWmiValue(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string propertyName = (string)request[PsdrSDKConstants.PropertyNameJsonName];
            // Only the class after FROM is read. The SELECT list and any WHERE clause are ignored,
            // and each class holds one instance, whereas WMI would filter instances by the WHERE
            // clause.
            string wmiClass = Regex.Match((string)request[PsdrSDKConstants.WmiQueryJsonName] ?? string.Empty, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            JObject instance = (machine["wmi"] as JObject)?.Properties().FirstOrDefault(p => string.Equals(p.Name, wmiClass, StringComparison.OrdinalIgnoreCase))?.Value as JObject;
            JProperty value = instance?.Properties().FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (value == null)
            {
                throw new ServiceFault(PsdrServiceErrors.InternalError, $"no {propertyName} in {wmiClass}");
            }
            return (string)value.Value;
        }
    }
}
