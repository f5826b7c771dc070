namespace Ixvevo.PrintScanDoctor.SharedLibrary.Data_Providers
{
    /// <summary>
    /// Device property names requested from the device enumeration, one list per query; each
    /// holds the properties CommonUtil reads from that query's results.
    /// </summary>
    internal static class DeviceInfoVocabulary
    {
        /// <summary>
        /// Print queue interfaces (DeviceInformation.FindAllAsync).
        /// </summary>
        internal static readonly string[] RequestedPrintQueueAdditionalProperties =
        {
            "System.Devices.DeviceInstanceId",
            "System.Devices.ContainerId",
            "System.ItemNameDisplay",
            "System.DeviceInterface.PrinterDriverName",
            "System.DeviceInterface.PrinterPortName"
        };

        /// <summary>
        /// Print queue device nodes (PnpObject.FindAllAsync).
        /// </summary>
        internal static readonly string[] RequestedPrintQueuePnPAdditionalProperties =
        {
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},14",
            "System.Devices.Parent",
            "System.Devices.IsNetworkConnected",
            "System.Devices.CategoryIds",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},13",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},2",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},3",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},4",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},9",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},9",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},36",
            "System.Devices.DeviceHasProblem",
            "System.Devices.NotWorkingProperly",
            "System.DeviceInterface.PrinterDriverDirectory",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},5",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},8",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},10"
        };

        /// <summary>
        /// Device containers (PnpObject.CreateFromIdAsync).
        /// </summary>
        internal static readonly string[] RequestedContainerPnpProperties =
        {
            "System.Devices.ModelName",
            "System.Devices.ModelNumber"
        };
    }
}
