// Stands in for the Windows platform API (WinRT projection): Windows.Devices.Enumeration.Pnp,
// answered from the stand-in PC file's PnP device nodes ("devices") and device containers ("containers").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Windows.Foundation;
using Windows.StandIn;

namespace Windows.Devices.Enumeration.Pnp
{
    public enum PnpObjectType
    {
        DeviceContainer = 2,
        Device = 3
    }

    /// <summary>
    /// A device node or device container, with the requested properties.
    /// </summary>
    public sealed class PnpObject
    {
        private PnpObject(DeviceObject device, IEnumerable<string> requestedProperties)
        {
            Properties = device.Select(requestedProperties);
        }

        public IReadOnlyDictionary<string, object> Properties { get; }

        public static IAsyncOperation<PnpObjectCollection> FindAllAsync(PnpObjectType type, IEnumerable<string> requestedProperties, string aqsFilter)
        {
            return AsyncOperation.Run(() => new PnpObjectCollection(
                Objects(type).Where(device => Aqs.Matches(aqsFilter, device.Properties))
                             .Select(device => new PnpObject(device, requestedProperties))
                             .ToList()));
        }

        /// <summary>
        /// The object with this id (braces around a GUID id are optional); an unknown id fails with
        /// "element not found", as on Windows.
        /// </summary>
        public static IAsyncOperation<PnpObject> CreateFromIdAsync(PnpObjectType type, string id, IEnumerable<string> requestedProperties)
        {
            return AsyncOperation.Run(() =>
            {
                DeviceObject device = Objects(type).FirstOrDefault(candidate =>
                    !string.IsNullOrEmpty(id) && string.Equals(candidate.Id?.Trim('{', '}'), id.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
                if (device == null)
                {
                    throw new Exception("Element not found.") { HResult = unchecked((int)0x80070490) };
                }
                return new PnpObject(device, requestedProperties);
            });
        }

        private static IEnumerable<DeviceObject> Objects(PnpObjectType type)
        {
            return StandInPc.Objects(StandInPc.Load(), type == PnpObjectType.Device ? "devices" : "containers");
        }
    }

    public sealed class PnpObjectCollection : ReadOnlyCollection<PnpObject>
    {
        internal PnpObjectCollection(IList<PnpObject> list) : base(list)
        {
        }
    }
}
