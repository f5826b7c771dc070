// Stands in for the Windows platform API (WinRT projection): Windows.Devices.WiFiDirect.
namespace Windows.Devices.WiFiDirect
{
    public enum WiFiDirectDeviceSelectorType
    {
        AssociationEndpoint = 1
    }

    public sealed class WiFiDirectDevice
    {
        private WiFiDirectDevice()
        {
        }

        /// <summary>
        /// The selector of Wi-Fi Direct association endpoints: their protocol id.
        /// </summary>
        public static string GetDeviceSelector(WiFiDirectDeviceSelectorType type)
        {
            return "System.Devices.Aep.ProtocolId:=\"{0407d24e-53de-4c9a-9ba1-9ced54641188}\"";
        }
    }
}
