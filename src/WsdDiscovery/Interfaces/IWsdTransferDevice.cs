namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface is used to describe a WSD tranfer device. It provides metadata about the device.
    /// </summary>
    public interface IWsdTransferDevice
    {
        /// <summary>
        /// Gets or sets the firmwhare verison of the device.
        /// </summary>
        string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the friendly name of the device. This may or may not match the friendly name from teh mDNS request.
        /// </summary>
        string FriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the device.
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the product number of the device.
        /// </summary>
        string ProductNumber { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the device.
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// Gets or sets the model name of the device.
        /// </summary>
        string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer of the device.
        /// </summary>
        string Manufacturer { get; set; }

        /// <summary>
        /// Gets the URI list of the service endpoints.
        /// </summary>
        Dictionary<string, string> Endpoints { get; }

        /// <summary>
        /// This API is to get metadata from the WSD endpoint and decode specific services if possible.
        /// </summary>
        /// <param name="endpointAddress">The URI of the endpoint.</param>
        /// <param name="xaddrs">The device address as stored in the parent encapsulating the object.</param>
        /// <returns>True if it worked, otherwise it returns false.</returns>
        Task<bool> GetMetadata(string endpointAddress, string xaddrs);

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        void Dispose();
    }
}
