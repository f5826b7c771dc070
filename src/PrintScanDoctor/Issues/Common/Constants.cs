namespace Ixvevo.PrintScanDoctor.Issues.Common
{
    /// <summary>
    /// LEDM resource paths and element local names read by XmlUtil.
    /// </summary>
    public static class Constants
    {
        public const string PRODUCT_CONFIG_DYN_URI = "/DevMgmt/ProductConfigDyn.xml";
        public const string IO_MGMT = "/IoMgmt";
        // Appended to an adapter's resource URI, e.g. "/IoMgmt/Adapters/Eth0" + "/Protocols".
        public const string PROTOCOLS = "/Protocols";
        public const string PROFILES_ACTIVE = "/Profiles/Active";
        public const string RESOURCE_URI = "ResourceURI";
        public const string RESOURCE_NODE = "ResourceNode";
        public const string RESOURCE_LINK = "ResourceLink";
        // dd:Name and dd:DeviceConnectivityPortType of an adapter's io:HardwareConfig.
        public const string NAME = "Name";
        public const string DEVICE_CONNECTIVITY_PORT_TYPE = "DeviceConnectivityPortType";
        public const string PROTOCOL = "Protocol";
        public const string NETWORK_PROFILE = "NetworkProfile";
        // Joined with "IPv4"/"IPv6": io:Addresses/io:IPv4Addresses/io:IPv4Address/dd:IPv4Address.
        public const string ADDRESSES = "Addresses";
        public const string ADDRESS = "Address";
        // Joined with "IPv4"/"IPv6": io:IPv4Network, io:IPv6Network.
        public const string NETWORK = "Network";
        public const string IP_ADDRESS = "IPAddress";
    }
}
