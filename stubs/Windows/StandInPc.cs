// Stands in for the Windows platform API (WinRT projection): the PC it reports on, read from the
// stand-in PC file (env PSDR_MACHINE) on every call, and the AQS selectors evaluated against it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Windows.StandIn
{
    /// <summary>
    /// One device object of the file: a print queue interface, a USB printer interface, an
    /// association endpoint (service), a PnP device node or a device container.
    /// </summary>
    internal sealed class DeviceObject
    {
        internal string Id;
        internal string Name;
        internal bool IsDefault;
        internal int UsbPort;
        internal Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The requested properties this object has, keyed as requested.
        /// </summary>
        internal Dictionary<string, object> Select(IEnumerable<string> requestedProperties)
        {
            var selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in requestedProperties ?? Enumerable.Empty<string>())
            {
                if (Properties.TryGetValue(key, out object value))
                {
                    selected[key] = value;
                }
            }
            return selected;
        }
    }

    internal static class StandInPc
    {
        /// <summary>
        /// The interface class of print queues.
        /// </summary>
        private const string PrintQueueInterfaceClass = "{0ecef634-6ef0-472a-8085-5ad023ecbccd}";

        internal static JObject Load()
        {
            string path = Environment.GetEnvironmentVariable("PSDR_MACHINE");
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("PSDR_MACHINE does not name the stand-in PC file.");
            }
            return JObject.Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// The objects of one of the lists "devices", "containers", "usbPrinters", "wsdPrinters",
        /// "wifiDirectPrinters": { "id", "name", "usbPort", "properties": { "&lt;property key&gt;": value } }.
        /// </summary>
        internal static IEnumerable<DeviceObject> Objects(JObject machine, string list)
        {
            foreach (JObject entry in machine[list] ?? new JArray())
            {
                var device = new DeviceObject { Id = (string)entry["id"], Name = (string)entry["name"], UsbPort = (int?)entry["usbPort"] ?? 0 };
                foreach (JProperty property in ((JObject)entry["properties"])?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    device.Properties[property.Name] = ToValue(property.Value);
                }
                yield return device;
            }
        }

        /// <summary>
        /// The print queue interfaces, one per entry of "printQueues".
        /// </summary>
        internal static IEnumerable<DeviceObject> PrintQueues(JObject machine)
        {
            string defaultQueue = (string)machine["defaultQueue"];
            foreach (JObject queue in machine["printQueues"] ?? new JArray())
            {
                string name = (string)queue["name"];
                var device = new DeviceObject { Id = (string)queue["interfaceId"] ?? name, Name = name, IsDefault = name == defaultQueue };
                device.Properties["System.ItemNameDisplay"] = name;
                device.Properties["System.Devices.InterfaceClassGuid"] = PrintQueueInterfaceClass;
                device.Properties["System.Devices.InterfaceEnabled"] = true;
                device.Properties["System.Devices.DeviceInstanceId"] = (string)queue["deviceInstanceId"];
                device.Properties["System.Devices.ContainerId"] = (string)queue["containerId"];
                device.Properties["System.DeviceInterface.PrinterDriverName"] = (string)queue["driverName"];
                device.Properties["System.DeviceInterface.PrinterPortName"] = (string)queue["portName"];
                yield return device;
            }
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Integer:
                    return (long)token;
                case JTokenType.Array:
                    return token.Select(item => (string)item).ToArray();
                case JTokenType.Null:
                    return null;
                default:
                    return (string)token;
            }
        }
    }

    /// <summary>
    /// Advanced Query Syntax as the library writes it: terms "Key:=Value", "Key:="Value"",
    /// "Key:=System.StructuredQueryType.Boolean#True" (equals) and "Key:~~"Value"" (contains),
    /// joined by AND and OR (AND binds first). Text compares without regard to case; an empty
    /// selector matches everything.
    /// </summary>
    internal static class Aqs
    {
        private const string BooleanPrefix = "System.StructuredQueryType.Boolean#";

        private static readonly Regex Term = new Regex("\\G\\s*(?:(?<join>AND|OR)\\s+)?(?<key>[^\\s:]+)\\s*(?<op>:=|:~~)\\s*(?:\"(?<value>[^\"]*)\"|(?<value>[^\\s\"]+))\\s*");

        internal static bool Matches(string aqsFilter, IReadOnlyDictionary<string, object> properties)
        {
            if (string.IsNullOrWhiteSpace(aqsFilter))
            {
                return true;
            }

            bool anyGroup = false;
            bool group = true;
            int end = 0;
            for (Match term = Term.Match(aqsFilter); term.Success; term = term.NextMatch())
            {
                string join = term.Groups["join"].Value;
                if ((end == 0) != (join.Length == 0))
                {
                    break;
                }
                if (join == "OR")
                {
                    anyGroup |= group;
                    group = true;
                }
                group &= Test(properties, term.Groups["key"].Value, term.Groups["op"].Value, term.Groups["value"].Value);
                end = term.Index + term.Length;
            }

            if (end != aqsFilter.Length)
            {
                throw new ArgumentException("The stand-in does not read this selector: " + aqsFilter);
            }
            return anyGroup | group;
        }

        private static bool Test(IReadOnlyDictionary<string, object> properties, string key, string op, string value)
        {
            if (!properties.TryGetValue(key, out object property) || property == null)
            {
                return false;
            }
            if (value.StartsWith(BooleanPrefix, StringComparison.Ordinal))
            {
                value = value.Substring(BooleanPrefix.Length);
            }

            IEnumerable<string> texts = property is string[] items ? items : new[] { Convert.ToString(property, CultureInfo.InvariantCulture) };
            return texts.Any(text => text != null && (op == ":="
                ? string.Equals(text, value, StringComparison.OrdinalIgnoreCase)
                : text.Contains(value, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
