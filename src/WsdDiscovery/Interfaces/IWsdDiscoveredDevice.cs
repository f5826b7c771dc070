namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface is used to inform the consumer that a mDNS message that they requetsed (or just happened to use
    /// the right scope...) has been received.
    /// </summary>
    public interface IWsdDiscoveredDevice
    {
        /// <summary>
        /// Gets or sets the Manufacturer for this device.
        /// </summary>
        string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the Model Name for thid device.
        /// </summary>
        string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the Name of this device.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the device.
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// Gets or sets the mDNS ID of the device.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets or sets the list of services from the device.
        /// </summary>
        string Services { get; set; }

        /// <summary>
        /// Gets or sets the MAC address of the device.
        /// </summary>
        string HardwareAddress { get; set; }

        /// <summary>
        /// Gets or sets the IP v4 address from the device. This value might not match what is in the IPAddress field.
        /// </summary>
        string Ipv4Address { get; set; }

        /// <summary>
        /// Gets or sets the hostname for the device.
        /// </summary>
        string Hostname { get; set; }

        /// <summary>
        /// Gets or sets the device ID. 
        /// </summary>
        string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the device.
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the model number of the device.
        /// </summary>
        string ProductNumber { get; set; }

        /// <summary>
        /// Gets or sets the type of the network the device is connected to. 
        /// </summary>
        string AdapterType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is online or not.
        /// </summary>
        bool IsOnline { get; set; }

        /// <summary>
        /// This method is used to create new devices that not only add XML data to the device class but also decode
        /// the data in the XML.
        /// </summary>
        /// <param name="strm">The new XML to add onto the device.</param>
        /// <param name="apiHelper">A class for creating mDNS values.</param>
        /// <returns>True if it works or False if the initialize failed.</returns>
        Task<bool> Initialize(Stream strm, IWsdApiHelper apiHelper);
    }
}
