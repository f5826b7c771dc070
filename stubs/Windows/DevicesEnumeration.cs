// Stands in for the Windows platform API (WinRT projection): Windows.Devices.Enumeration, answered
// from the stand-in PC file (print queues, USB printers, WSD and Wi-Fi Direct printers).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.Foundation;
using Windows.StandIn;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpointService = 7
    }

    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started = 1,
        EnumerationCompleted = 2,
        Stopped = 4
    }

    /// <summary>
    /// A device object found by a selector, with the requested properties.
    /// </summary>
    public sealed class DeviceInformation
    {
        private DeviceInformation(DeviceObject device, IEnumerable<string> additionalProperties)
        {
            Id = device.Id;
            Name = device.Name;
            IsDefault = device.IsDefault;
            Dictionary<string, object> properties = device.Select(additionalProperties);
            properties["System.ItemNameDisplay"] = device.Name;
            Properties = properties;
        }

        public string Id { get; }

        public string Name { get; }

        public bool IsDefault { get; }

        public IReadOnlyDictionary<string, object> Properties { get; }

        public static DeviceWatcher CreateWatcher(string aqsFilter)
        {
            return new DeviceWatcher(aqsFilter, null, null);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            return new DeviceWatcher(aqsFilter, additionalProperties, null);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher(aqsFilter, additionalProperties, kind);
        }

        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            return FindAllAsync(aqsFilter, null);
        }

        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            return AsyncOperation.Run(() => new DeviceInformationCollection(Find(aqsFilter, additionalProperties, null)));
        }

        /// <summary>
        /// The objects the selector matches. With kind AssociationEndpointService these are the
        /// WSD printers' services; without a kind the selector alone picks among the print queue
        /// and USB printer interfaces and the Wi-Fi Direct endpoints.
        /// </summary>
        internal static List<DeviceInformation> Find(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind? kind)
        {
            JObject machine = StandInPc.Load();
            IEnumerable<DeviceObject> devices = kind == DeviceInformationKind.AssociationEndpointService
                ? StandInPc.Objects(machine, "wsdPrinters")
                : StandInPc.PrintQueues(machine).Concat(StandInPc.Objects(machine, "usbPrinters")).Concat(StandInPc.Objects(machine, "wifiDirectPrinters"));
            return devices.Where(device => Aqs.Matches(aqsFilter, device.Properties))
                          .Select(device => new DeviceInformation(device, additionalProperties))
                          .ToList();
        }
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> list) : base(list)
        {
        }
    }

    /// <summary>
    /// Never raised by the stand-in: its devices do not change while watched.
    /// </summary>
    public sealed class DeviceInformationUpdate
    {
        private DeviceInformationUpdate()
        {
        }
    }

    /// <summary>
    /// Raises Added for each matching object and then EnumerationCompleted, on a pool thread.
    /// </summary>
    public sealed class DeviceWatcher
    {
        private readonly string aqsFilter;
        private readonly IEnumerable<string> additionalProperties;
        private readonly DeviceInformationKind? kind;

        internal DeviceWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind? kind)
        {
            this.aqsFilter = aqsFilter;
            this.additionalProperties = additionalProperties;
            this.kind = kind;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; }

        /// <summary>
        /// Windows throws when Start is called in a state other than Created, Stopped or Aborted;
        /// this stub starts again from any state.
        /// </summary>
        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            Task.Run(() =>
            {
                foreach (DeviceInformation device in DeviceInformation.Find(aqsFilter, additionalProperties, kind))
                {
                    if (Status != DeviceWatcherStatus.Started)
                    {
                        return;
                    }
                    Added?.Invoke(this, device);
                }
                if (Status == DeviceWatcherStatus.Started)
                {
                    Status = DeviceWatcherStatus.EnumerationCompleted;
                    EnumerationCompleted?.Invoke(this, null);
                }
            });
        }

        /// <summary>
        /// Windows first moves to Stopping and raises Stopped later, after pending events; here
        /// Status becomes Stopped and Stopped fires at once, on the caller's thread.
        /// </summary>
        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
